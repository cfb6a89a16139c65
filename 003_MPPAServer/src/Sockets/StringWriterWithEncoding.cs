/*
 * A StringWriter whose Encoding property reports the encoding given at construction instead of the
 * default UTF-16, so XML declarations written through it match.
 */
using System.IO;
using System.Text;

namespace com.selvenex.services.mppa.core.Sockets
{
    public sealed class StringWriterWithEncoding : StringWriter
    {
        private readonly Encoding encoding;

        public StringWriterWithEncoding(Encoding encoding)
        {
            this.encoding = encoding;
        }

        public override Encoding Encoding
        {
            get { return encoding; }
        }
    }
}
