// Stand-in for WindowsFirewallHelper (not served by the registry) and the Windows Firewall, a host
// that isn't here: only the members that FirewallLibrary calls. The rules live in memory for the
// process.
using System;
using System.Collections.Generic;

namespace WindowsFirewallHelper
{
    [Flags]
    public enum FirewallProfiles
    {
        Domain = 1,
        Private = 2,
        Public = 4
    }

    public enum FirewallAction
    {
        Block = 0,
        Allow = 1
    }

    public enum FirewallDirection
    {
        Inbound = 0,
        Outbound = 1
    }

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

    public interface IRule
    {
        FirewallAction Action { get; }
        FirewallDirection Direction { get; set; }
        bool IsEnable { get; }
        string[] LocalAddresses { get; }
        ushort[] LocalPorts { get; }
        FirewallPortType LocalPortType { get; }
        string Name { get; }
        FirewallProfiles Profiles { get; set; }
        string Protocol { get; }
        string[] RemoteAddresses { get; }
        ushort[] RemotePorts { get; }
        FirewallScope Scope { get; }
    }

    public class FirewallProfile
    {
        internal FirewallProfile(FirewallProfiles type)
        {
            Type = type;
        }

        public FirewallProfiles Type { get; private set; }
    }

    public class FirewallManager
    {
        public static FirewallManager Instance { get; } = new FirewallManager();

        /// <summary>
        /// The rules of the firewall, in the order they were added.
        /// </summary>
        public ICollection<IRule> Rules { get; } = new List<IRule>();

        /// <summary>
        /// The profile in force: this machine counts as a private network.
        /// </summary>
        public FirewallProfile GetProfile() => new FirewallProfile(FirewallProfiles.Private);

        /// <summary>
        /// A new, enabled rule that lets the program use all addresses, ports and protocols. It is
        /// not in Rules until it is added.
        /// </summary>
        public IRule CreateApplicationRule(FirewallProfiles profiles, string name, FirewallAction action, string fileName)
        {
            return new ApplicationRule
            {
                Action = action,
                ApplicationName = fileName,
                Name = name,
                Profiles = profiles
            };
        }

        private class ApplicationRule : IRule
        {
            public FirewallAction Action { get; set; }
            public string ApplicationName { get; set; }
            public FirewallDirection Direction { get; set; }
            public bool IsEnable => true;
            public string[] LocalAddresses => new[] { "*" };
            public ushort[] LocalPorts => new ushort[0];
            public FirewallPortType LocalPortType => FirewallPortType.All;
            public string Name { get; set; }
            public FirewallProfiles Profiles { get; set; }
            public string Protocol => "Any";
            public string[] RemoteAddresses => new[] { "*" };
            public ushort[] RemotePorts => new ushort[0];
            public FirewallScope Scope => FirewallScope.All;
        }
    }
}
