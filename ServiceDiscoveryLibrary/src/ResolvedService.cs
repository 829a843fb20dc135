/*
 * Holds the details reported for one resolved service; the internal setters let only code in this
 * assembly fill them, while callers can only read them.
 */
namespace ServiceDiscoveryLibrary
{
    public class ResolvedService
    {
        public string AddressProtocol { get; internal set; }
        public string FullName { get; internal set; }
        public string HostName { get; internal set; }
        public string IPAddress { get; internal set; }
        public string NetworkInterface { get; internal set; }
        public short Port { get; internal set; }
    }
}
