using System;

namespace FirewallLibrary
{
    /// <summary>
    /// Thrown by FirewallFacade for every failure of the firewall library.
    /// </summary>
    public class FirewallException : Exception
    {
        public FirewallException()
            : base()
        {
        }

        public FirewallException(string message)
            : base(message)
        {
        }

        public FirewallException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Keeps the original message and wraps the original exception as inner.
        /// </summary>
        public static FirewallException FromException(Exception e) => new FirewallException(e.Message, e);
    }
}
