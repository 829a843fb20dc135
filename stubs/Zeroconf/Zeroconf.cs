// Stand-in for ArkaneSystems.Arkane.Zeroconf (not served by the registry) and Bonjour, a host
// service that isn't here: only the members that ServiceDiscoveryLibrary calls. It works within
// this process and sends nothing on the network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace ArkaneSystems.Arkane.Zeroconf
{
    public enum AddressProtocol
    {
        Any,
        IPv4,
        IPv6
    }

    public enum ServiceErrorCode
    {
        NoError,
        NameConflict
    }

    public delegate void ServiceBrowseEventHandler(object o, ServiceBrowseEventArgs args);

    public delegate void ServiceResolvedEventHandler(object o, ServiceResolvedEventArgs args);

    public delegate void RegisterServiceEventHandler(object o, RegisterServiceEventArgs args);

    public class ServiceBrowseEventArgs : EventArgs
    {
        internal ServiceBrowseEventArgs(IResolvableService service)
        {
            Service = service;
        }

        public IResolvableService Service { get; private set; }
    }

    public class ServiceResolvedEventArgs : EventArgs
    {
    }

    public class RegisterServiceEventArgs : EventArgs
    {
        internal RegisterServiceEventArgs(ServiceErrorCode serviceError)
        {
            ServiceError = serviceError;
        }

        public ServiceErrorCode ServiceError { get; private set; }
    }

    public interface IResolvableService
    {
        event ServiceResolvedEventHandler Resolved;

        AddressProtocol AddressProtocol { get; }
        string FullName { get; }
        IPHostEntry HostEntry { get; }
        string Name { get; }
        int NetworkInterface { get; }
        short Port { get; }
        string RegType { get; }
        string ReplyDomain { get; }

        void Resolve();
    }

    /// <summary>
    /// Raises ServiceAdded for each service of its type, registered before Browse or after.
    /// </summary>
    public class ServiceBrowser : IDisposable
    {
        internal static readonly List<ServiceBrowser> Browsers = new List<ServiceBrowser>();

        private string regType;

        public event ServiceBrowseEventHandler ServiceAdded;
        /// <summary>
        /// The stand-in does not report a registration that is disposed, so this is never raised.
        /// </summary>
        public event ServiceBrowseEventHandler ServiceRemoved
        {
            add { }
            remove { }
        }

        /// <summary>
        /// This stub ignores interfaceIndex, addressProtocol and domain, so every service
        /// registered in this process with a matching type is reported, whatever its domain. The
        /// library passes these arguments on to the DNS-SD browse, where a domain narrows the
        /// search.
        /// </summary>
        public void Browse(uint interfaceIndex, AddressProtocol addressProtocol, string regtype, string domain)
        {
            this.regType = regtype;
            RegisterService[] services;
            lock (Browsers)
            {
                Browsers.Add(this);
                services = RegisterService.Registered.Where(service => service.RegType == regtype).ToArray();
            }
            foreach (RegisterService service in services)
            {
                Add(service);
            }
        }

        public void Dispose()
        {
            lock (Browsers)
            {
                Browsers.Remove(this);
            }
        }

        internal void Add(RegisterService service)
        {
            if (service.RegType == this.regType)
            {
                ServiceAdded?.Invoke(this, new ServiceBrowseEventArgs(new BrowsedService(service)));
            }
        }
    }

    /// <summary>
    /// Register records the service and answers Response before it returns: NoError, or
    /// NameConflict for a name already registered with that type. Dispose withdraws it.
    /// </summary>
    public class RegisterService : IDisposable
    {
        internal static readonly List<RegisterService> Registered = new List<RegisterService>();

        public event RegisterServiceEventHandler Response;

        public string Name { get; set; }
        public short Port { get; set; }
        public string RegType { get; set; }
        public string ReplyDomain { get; set; }

        public void Register()
        {
            ServiceBrowser[] browsers;
            lock (ServiceBrowser.Browsers)
            {
                if (Registered.Any(service => service.Name == this.Name && service.RegType == this.RegType))
                {
                    browsers = null;
                }
                else
                {
                    Registered.Add(this);
                    browsers = ServiceBrowser.Browsers.ToArray();
                }
            }
            Response?.Invoke(this, new RegisterServiceEventArgs(browsers == null ? ServiceErrorCode.NameConflict : ServiceErrorCode.NoError));
            foreach (ServiceBrowser browser in browsers ?? new ServiceBrowser[0])
            {
                browser.Add(this);
            }
        }

        public void Dispose()
        {
            lock (ServiceBrowser.Browsers)
            {
                Registered.Remove(this);
            }
        }
    }

    /// <summary>
    /// A registered service as a browser sees it; resolving gives this machine's loopback host
    /// entry and the registered port.
    /// </summary>
    internal class BrowsedService : IResolvableService
    {
        private readonly RegisterService service;

        public BrowsedService(RegisterService service)
        {
            this.service = service;
        }

        public event ServiceResolvedEventHandler Resolved;

        public AddressProtocol AddressProtocol { get; private set; }
        public string FullName { get; private set; }
        public IPHostEntry HostEntry { get; private set; }
        public string Name => service.Name;
        public int NetworkInterface { get; private set; }
        public short Port { get; private set; }
        public string RegType => service.RegType;
        public string ReplyDomain => service.ReplyDomain;

        public void Resolve()
        {
            AddressProtocol = AddressProtocol.IPv4;
            FullName = $"{Name}.{RegType}.{ReplyDomain}";
            HostEntry = new IPHostEntry { HostName = "localhost", AddressList = new[] { IPAddress.Loopback } };
            NetworkInterface = System.Net.NetworkInformation.NetworkInterface.LoopbackInterfaceIndex;
            Port = service.Port;
            Resolved?.Invoke(this, new ServiceResolvedEventArgs());
        }
    }
}
