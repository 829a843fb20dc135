/*
 * Wraps a Service or ResolvedService in an EventArgs subclass so that the facade's events can hand
 * it to handlers; each payload is set once, in the constructor.
 */
using System;

namespace ServiceDiscoveryLibrary
{
    public class ServiceAddedEventArgs : EventArgs
    {
        /// <summary>
        /// The private setter means the payload cannot be replaced after construction.
        /// </summary>
        public Service Service { get; private set; }

        public ServiceAddedEventArgs(Service service)
        {
            // Stores the given reference as passed, without checking it for null.
            this.Service = service;
        }
    }

    public class ServiceRemovedEventArgs : EventArgs
    {
        public Service Service { get; private set; }

        public ServiceRemovedEventArgs(Service service)
        {
            this.Service = service;
        }
    }

    public class ServiceResolvedEventArgs : EventArgs
    {
        public ResolvedService ResolvedService { get; private set; }

        public ServiceResolvedEventArgs(ResolvedService service)
        {
            this.ResolvedService = service;
        }
    }
}
