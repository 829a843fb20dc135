using System;

namespace MobileDeviceProcess
{
    // Defines a process exception
    class ProcessException : Exception
    {
        // Initializes an instance of the process exception class
        public ProcessException()
            : base()
        {
        }

        // Initializes an instance of the process exception class
        public ProcessException(string message)
            : base(message)
        {
        }

        // Initializes an instance of the process exception class
        public ProcessException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        // Creates a process exception from the specified exception
        public static ProcessException FromException(Exception e)
        {
            // Reuses the message of the wrapped exception. The original type and stack trace stay
            // available as InnerException.
            return new ProcessException(e.Message, e);
        }
    }
}
