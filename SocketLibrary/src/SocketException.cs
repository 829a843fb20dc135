/*
 * Library exception for server start and stop failures; FromException copies another exception's
 * message and keeps that exception as the inner exception, so its stack trace is preserved.
 */
using System;

namespace SocketLibrary
{
    public class SocketException : Exception
    {
        public SocketException()
            : base()
        {
        }

        public SocketException(string message)
            : base(message)
        {
        }

        public SocketException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public static SocketException FromException(Exception e) => new SocketException(e.Message, e);
    }
}
