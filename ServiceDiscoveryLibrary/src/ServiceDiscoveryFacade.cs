/*
 * Wraps the Zeroconf service browser and registration for HTTP-over-TCP services in the local
 * domain, and hands results to subscribers as this library's own event types. The constructor
 * hooks the browser's added and removed events, and Listen then starts browsing. Each added
 * service raises ServiceAdded and is then resolved, which leads to ServiceResolved.
 * RegisterService announces a service and keeps the registration so Dispose can release it
 * together with the browser. Failures from the Zeroconf calls are rethrown as
 * ServiceDiscoveryException, with their message inserted into a fixed text.
 */
using System;
using ArkaneSystems.Arkane.Zeroconf;

namespace ServiceDiscoveryLibrary
{
    public class ServiceDiscoveryFacade : IServiceDiscoveryFacade, IDisposable
    {
        /// <summary>
        /// Set in the constructor and set to null by Dispose, so Listen has to be called before
        /// Dispose.
        /// </summary>
        private ServiceBrowser serviceBrowser;
        /// <summary>
        /// Holds the latest registration that Register accepted without throwing, and each
        /// successful RegisterService call replaces it; Dispose releases only the one held here.
        /// </summary>
        private RegisterService registerService;

        /// <summary>
        /// Each event starts with an empty handler, so the private handlers can raise it without a
        /// null check even when nobody has subscribed.
        /// </summary>
        public event ServiceAddedHandler ServiceAdded = (e =>
        {
        });

        public event ServiceRemovedHandler ServiceRemoved = (e =>
        {
        });

        public event ServiceResolvedHandler ServiceResolved = (e =>
        {
        });

        /// <summary>
        /// The {0} slot receives the underlying error text, for example "Could not listen: "
        /// followed by the exception message.
        /// </summary>
        private const string ErrorListen = "Could not listen: {0}";
        private const string ErrorRegistration = "Could not register service: {0}";

        public const string DomainLocal = "local.";
        /// <summary>
        /// Used both as the browse type in Listen and as RegType in RegisterService, so this facade
        /// only finds services of the kind it registers.
        /// </summary>
        public const string ServiceTypeHttpTcp = "_http._tcp";

        /// <summary>
        /// The handlers are attached here, before any Listen call, so the first browse results
        /// already reach them.
        /// </summary>
        public ServiceDiscoveryFacade()
        {
            serviceBrowser = new ServiceBrowser();
            serviceBrowser.ServiceAdded += OnServiceAdded;
            serviceBrowser.ServiceRemoved += OnServiceRemoved;
        }

        ~ServiceDiscoveryFacade()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Listen()
        {
            try
            {
                // Only services of ServiceTypeHttpTcp are browsed, on any address protocol.
                serviceBrowser.Browse(0, AddressProtocol.Any, ServiceTypeHttpTcp, "local");
            }
            catch (Exception e)
            {
                var msg = string.Format(ErrorListen, e.Message);
                throw new ServiceDiscoveryException(msg, e);
            }
        }

        public void RegisterService(string name, short port)
        {
            try
            {
                var svc = new RegisterService
                {
                    Name = name,
                    Port = port,
                    RegType = ServiceTypeHttpTcp,
                    ReplyDomain = DomainLocal
                };

                // The response handler is attached before Register is called, so a reply that
                // comes back straight away is still checked.
                svc.Response += OnRegisterServiceResponse;
                svc.Register();
                // Stored only after Register returns without throwing, so a registration that
                // failed there is never kept.
                registerService = svc;
            }
            catch (ServiceDiscoveryException)
            {
                throw;
            }
            catch (Exception e)
            {
                var msg = string.Format(ErrorRegistration, e.Message);
                throw new ServiceDiscoveryException(msg, e);
            }
        }

        /// <summary>
        /// The browser and the registration are released only on the Dispose path; the finalizer
        /// passes false and touches no other managed object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (serviceBrowser != null)
                {
                    serviceBrowser.Dispose();
                    serviceBrowser = null;
                }
                if (registerService != null)
                {
                    registerService.Dispose();
                    registerService = null;
                }
            }
        }

        /// <summary>
        /// Copies the browse result into this library's Service type, so subscribers need no
        /// Zeroconf types, then resolves the service.
        /// </summary>
        private void OnServiceAdded(object o, ServiceBrowseEventArgs args)
        {
            ServiceAdded(new ServiceAddedEventArgs(new Service
            {
                Name = args.Service.Name,
                ReplyDomain = args.Service.ReplyDomain,
                ServiceType = args.Service.RegType
            }));

            // Subscribing before Resolve means a resolution that finishes at once still reaches
            // OnServiceResolved.
            args.Service.Resolved += OnServiceResolved;
            args.Service.Resolve();
        }

        private void OnServiceRemoved(object o, ServiceBrowseEventArgs args)
        {
            ServiceRemoved(new ServiceRemovedEventArgs(new Service
            {
                Name = args.Service.Name,
                ReplyDomain = args.Service.ReplyDomain,
                ServiceType = args.Service.RegType
            }));
        }

        private void OnServiceResolved(object o, ArkaneSystems.Arkane.Zeroconf.ServiceResolvedEventArgs args)
        {
            // The sender is the service being resolved. Only the first entry of its host address
            // list is reported as IPAddress.
            var svc = o as IResolvableService;
            ServiceResolved(new ServiceResolvedEventArgs(new ResolvedService
            {
                AddressProtocol = svc.AddressProtocol.ToString(),
                FullName = svc.FullName,
                HostName = svc.HostEntry.HostName,
                IPAddress = svc.HostEntry.AddressList[0].ToString(),
                NetworkInterface = svc.NetworkInterface.ToString(),
                Port = svc.Port
            }));
        }

        private void OnRegisterServiceResponse(object o, RegisterServiceEventArgs args)
        {
            // Any code other than NoError becomes a ServiceDiscoveryException. Its message ends
            // with the name of the error code.
            if (args.ServiceError != ServiceErrorCode.NoError)
            {
                var msg = string.Format(ErrorRegistration, args.ServiceError.ToString());
                throw new ServiceDiscoveryException(msg);
            }
        }
    }
}
