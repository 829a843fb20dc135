/*
 * Defines the exception type that the service discovery library raises. It can be built empty,
 * from a message, or wrapped around another exception.
 */
using System;

namespace ServiceDiscoveryLibrary
{
    public class ServiceDiscoveryException : Exception
    {
        public ServiceDiscoveryException()
        {
        }

        public ServiceDiscoveryException(string message)
                : base(message)
        {
        }

        public ServiceDiscoveryException(string message, Exception innerException)
                : base(message, innerException)
        {
        }

        /// <summary>
        /// Reuses the original message and keeps the original as InnerException, so its type and
        /// stack trace stay reachable.
        /// </summary>
        public static ServiceDiscoveryException FromException(Exception e)
        {
            return new ServiceDiscoveryException(e.Message, e);
        }
    }
}
