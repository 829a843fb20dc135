/*
 * Defines two exception types, PrintException and PrinterException, that share one shape: the
 * three usual constructors plus a static FromException helper. FromException wraps any caught
 * exception in the library's own type, copying its message and keeping the original as the inner
 * exception.
 */
using System;

namespace PrintLibrary
{
    class PrintException : Exception
    {
        public PrintException()
        {
        }

        public PrintException(String message)
            : base(message)
        {
        }

        public PrintException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        public static PrintException FromException(Exception e)
        {
            // Callers see the original text, and the full cause stays reachable through
            // InnerException.
            return new PrintException(e.Message, e);
        }
    }

    class PrinterException : Exception
    {
        public PrinterException()
        {
        }

        public PrinterException(String message)
            : base(message)
        {
        }

        public PrinterException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        public static PrinterException FromException(Exception e)
        {
            return new PrinterException(e.Message, e);
        }
    }
}
