/*
 * Describes one discovered service, whose values only code in this assembly can set.
 */
namespace ServiceDiscoveryLibrary
{
    public class Service
    {
        public string Name { get; internal set; }
        public string ReplyDomain { get; internal set; }
        public string ServiceType { get; internal set; }
    }
}
