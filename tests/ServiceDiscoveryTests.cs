/*
 * Tests ServiceDiscoveryFacade, which registers named HTTP services and reports services seen on
 * the network through ServiceAdded and ServiceResolved. A name stays taken until the facade that
 * registered it is disposed.
 */
using System.Collections.Generic;
using System.Linq;
using ServiceDiscoveryLibrary;
using Xunit;

namespace Tests
{
    public class ServiceDiscoveryTests
    {
        [Fact]
        public void RegisteredServiceIsAddedThenResolved()
        {
            var seen = new List<string>();
            using (IServiceDiscoveryFacade serviceDiscovery = new ServiceDiscoveryFacade())
            {
                serviceDiscovery.ServiceAdded += args => seen.Add($"added {args.Service.Name} {args.Service.ServiceType} {args.Service.ReplyDomain}");
                serviceDiscovery.ServiceResolved += args => seen.Add($"resolved {args.ResolvedService.FullName} {args.ResolvedService.Port} {args.ResolvedService.HostName} {args.ResolvedService.IPAddress}");
                // Listening starts before registration, so the facade's own service shows up in
                // the events.
                serviceDiscovery.Listen();
                serviceDiscovery.RegisterService("PhotoPrint", 8080);
            }

            // Other services on the network may be reported too, so only PhotoPrint lines are
            // compared; the service is added first, then resolved to localhost at 127.0.0.1.
            Assert.Equal(new[] { "added PhotoPrint _http._tcp local.", "resolved PhotoPrint._http._tcp.local. 8080 localhost 127.0.0.1" }, seen.Where(line => line.Contains("PhotoPrint")));
        }

        [Fact]
        public void RegisteringANameTwiceThrowsUntilItIsDisposed()
        {
            using (var serviceDiscovery = new ServiceDiscoveryFacade())
            {
                serviceDiscovery.RegisterService("Gallery", 8081);
                // A second registration of the same name fails with NameConflict while the first
                // facade is alive.
                Assert.Equal("Could not register service: NameConflict", Assert.Throws<ServiceDiscoveryException>(() => serviceDiscovery.RegisterService("Gallery", 8082)).Message);
            }
            using (var serviceDiscovery = new ServiceDiscoveryFacade())
            {
                serviceDiscovery.RegisterService("Gallery", 8082);
            }
        }
    }
}
