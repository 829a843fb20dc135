using System;

namespace CommandLibrary
{
    /// <summary>
    /// Thrown by Command and CommandFactory when a message or its execution fails.
    /// </summary>
    public class CommandException : Exception
    {
        public CommandException()
            : base()
        {
        }

        public CommandException(string message)
            : base(message)
        {
        }

        public CommandException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Keeps the original message and wraps the original exception as inner.
        /// </summary>
        public static CommandException FromException(Exception e) => new CommandException(e.Message, e);
    }
}
