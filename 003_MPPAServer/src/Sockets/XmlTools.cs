/*
 * Converts objects to and from XML strings with XmlSerializer, checks an XML string against a
 * schema file beside the entry assembly, and reverses arrays into host byte order. SerializeToXML
 * writes through StringWriterWithEncoding so the declaration names UTF-8, and DeserializeToObject
 * reads such text back for the same type T. The methods share no state.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace com.selvenex.services.mppa.core.Sockets
{
    public static class XmlTools
    {
        public static string SerializeToXML<T>(this T value)
        {
            // A null value yields an empty string rather than an XML document, and
            // DeserializeToObject cannot read that back.
            if (value == null) return String.Empty;

            var serializer = new XmlSerializer(typeof(T));
            // Trick: use StringWriterWithEncoding to preset UTF8 output
            StringWriterWithEncoding writer = new StringWriterWithEncoding(new UTF8Encoding());
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            using (var xmlWriter = XmlWriter.Create(writer, settings))
            {
                serializer.Serialize(xmlWriter, value);
                return writer.ToString();
            }
        }

        public static T DeserializeToObject<T>(this string xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var sr = new StringReader(xml))
            {
                return (T)serializer.Deserialize(sr);
            }
        }

        public static void ValidateMessage(string xml)
        {
            var execDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            var readerSettings = new XmlReaderSettings();
            var schema = new XmlSchemaSet();

            // The path comes from the entry assembly's folder, not the working directory, so
            // ServiceRequest.xsd must sit next to the executable.
            schema.Add(null, Path.Combine(execDirectory, "ServiceRequest.xsd"));
            readerSettings.Schemas.Add(schema);
            readerSettings.ValidationType = ValidationType.Schema;

            XmlReader reader = XmlReader.Create(new StringReader(xml), readerSettings);

            XmlDocument document = new XmlDocument();
            document.Load(reader);

            // The reader settings carry no handler, so errors found while loading throw; this
            // second pass only prints to the console through ValidationEventHandler and returns
            // nothing to the caller.
            document.Validate(ValidationEventHandler);
        }

        private static void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            switch (e.Severity)
            {
                case XmlSeverityType.Error:
                    Console.WriteLine("=============Error=============== {0}", e.Message);
                    break;
                case XmlSeverityType.Warning:
                    Console.WriteLine("=============Warning============= {0}", e.Message);
                    break;
            }
        }
        public static void ConvertToHostOrder(this Array array)
        {
            // Reverses the whole array, so it should hold exactly one big-endian value: {0x00,
            // 0x01} becomes {0x01, 0x00}, which BitConverter.ToInt16 reads as 1.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(array);
            }
        }

    }
}
