/*
 * Defines a small exception hierarchy for socket errors. A base type carries only a message. Three
 * subtypes cover a disconnected remote host, a failed asynchronous read and a failed asynchronous
 * write, so callers can catch all of them through the base type.
 */
using System;

namespace com.selvenex.services.mppa.core.SocketServer.CustomExceptions
{
    public class CustomSocketException : Exception
    {
        public CustomSocketException(string exceptionMessage)
            : base(exceptionMessage)
        {

        }
    }

    public class RemoteHostDisconnectedException : CustomSocketException
    {
        public RemoteHostDisconnectedException(string exceptionMessage)
            : base(exceptionMessage)
        {

        }
    }

    public class ReadingAsyncException : CustomSocketException
    {
        public ReadingAsyncException(string exceptionMessage)
            : base(exceptionMessage)
        {

        }
    }

    public class WritingAsyncException : CustomSocketException
    {
        public WritingAsyncException(string exceptionMessage)
            : base(exceptionMessage)
        {

        }
    }
}
