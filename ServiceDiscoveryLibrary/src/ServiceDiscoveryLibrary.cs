/*
 * Defines the discovery facade contract: disposable implementations expose Listen and
 * RegisterService and report changes through three events.
 */
using System;

namespace ServiceDiscoveryLibrary
{
    /// <summary>
    /// Unlike EventHandler, these delegates pass only the args, with no sender.
    /// </summary>
    public delegate void ServiceAddedHandler(ServiceAddedEventArgs args);
    public delegate void ServiceRemovedHandler(ServiceRemovedEventArgs args);
    public delegate void ServiceResolvedHandler(ServiceResolvedEventArgs args);

    public interface IServiceDiscoveryFacade : IDisposable
    {
        event ServiceAddedHandler ServiceAdded;
        event ServiceRemovedHandler ServiceRemoved;
        event ServiceResolvedHandler ServiceResolved;

        void Listen();
        void RegisterService(string name, short port);
    }
}
