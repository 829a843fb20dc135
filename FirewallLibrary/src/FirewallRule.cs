/*
 * Plain data copy of a WindowsFirewallHelper rule, exposed through its own enums and string
 * addresses. FromRule fills every property, casting each enum by its numeric value and turning
 * addresses into strings.
 */
using System;
using System.Linq;

namespace FirewallLibrary
{
    public class FirewallRule
    {
        /// <summary>
        /// Flags, so values combine: Private | Public is 6.
        /// </summary>
        [Flags]
        public enum FirewallProfile
        {
            Domain = 1,
            Private = 2,
            Public = 4
        }

        /// <summary>
        /// FromRule casts by number, so each member means the right thing only while its value
        /// equals its library counterpart's value; reordering members would change results.
        /// </summary>
        public enum FirewallAction
        {
            Block,
            Allow
        }

        public enum FirewallDirection
        {
            Inbound,
            Outbound
        }

        /// <summary>
        /// Cast from the library rule's Scope by number, like the other enums.
        /// </summary>
        public enum FirewallScope
        {
            All = 0,
            LocalSubnet = 1,
            Specific = 2
        }

        public enum FirewallPortType
        {
            All = 0,
            Specific = 1,
            RPCDynamicPorts = 2,
            RPCEndpointMapper = 3,
            IPHTTPS = 4,
            EdgeTraversal = 5,
            PlayToDiscovery = 6
        }


        public FirewallAction Action { get; set; }
        public FirewallDirection Direction { get; set; }
        public bool IsEnabled { get; set; }
        public string[] LocalAddresses { get; set; }
        public ushort[] LocalPorts { get; set; }
        public FirewallPortType LocalPortType { get; set; }
        public string Name { get; set; }
        public FirewallProfile Profiles { get; set; }
        public string Protocol { get; set; }
        public string[] RemoteAddresses { get; set; }
        public ushort[] RemotePorts { get; set; }
        public FirewallScope Scope { get; set; }

        /// <summary>
        /// Copies each field of a library rule; LocalPorts and RemotePorts become new arrays, and
        /// each address is stored as its ToString() text.
        /// </summary>
        internal static FirewallRule FromRule(WindowsFirewallHelper.IRule rule)
        {
            return new FirewallRule
            {
                Action = (FirewallAction)rule.Action,
                Direction = (FirewallDirection)rule.Direction,
                IsEnabled = rule.IsEnable,
                LocalAddresses = rule.LocalAddresses.Select((address) => address.ToString()).ToArray(),
                LocalPorts = rule.LocalPorts.ToArray(),
                LocalPortType = (FirewallPortType)rule.LocalPortType,
                Name = rule.Name,
                Profiles = (FirewallProfile)rule.Profiles,
                Protocol = rule.Protocol.ToString(),
                RemoteAddresses = rule.RemoteAddresses.Select((address) => address.ToString()).ToArray(),
                RemotePorts = rule.RemotePorts.ToArray(),
                Scope = (FirewallScope)rule.Scope
            };
        }
    }
}
