/*
 * Exercises FirewallFacade, which creates a pair of rules for an application name: "<name> -
 * Inbound" and "<name> - Outbound". Both rules allow the given executable on the private and
 * public profiles. The second test first seeds conflicting rules through WindowsFirewallHelper's
 * FirewallManager. It then shows that creating the pair replaces those rules instead of adding
 * more.
 */
using System.Linq;
using FirewallLibrary;
using Xunit;

namespace Tests
{
    public class FirewallTests
    {
        [Fact]
        public void ApplicationRuleAllowsInboundAndOutbound()
        {
            IFirewallFacade firewall = new FirewallFacade();
            firewall.CreateApplicationRule("PrintServer", "/opt/PrintServer/PrintServer.exe");

            FirewallRule[] rules = firewall.GetRules();
            FirewallRule inbound = Assert.Single(rules, rule => rule.Name == "PrintServer - Inbound");
            FirewallRule outbound = Assert.Single(rules, rule => rule.Name == "PrintServer - Outbound");
            Assert.Equal(FirewallRule.FirewallDirection.Inbound, inbound.Direction);
            Assert.Equal(FirewallRule.FirewallDirection.Outbound, outbound.Direction);
            foreach (FirewallRule rule in new[] { inbound, outbound })
            {
                Assert.Equal(FirewallRule.FirewallAction.Allow, rule.Action);
                Assert.True(rule.IsEnabled);
                Assert.Equal(FirewallRule.FirewallProfile.Private | FirewallRule.FirewallProfile.Public, rule.Profiles);
            }
        }

        [Fact]
        public void CreatingAgainLeavesOneRuleOfEachName()
        {
            IFirewallFacade firewall = new FirewallFacade();
            for (int i = 0; i < 3; i++)
            {
                // Three blocking Domain-profile rules with the inbound name are added straight to
                // the manager's rule list, bypassing the facade.
                WindowsFirewallHelper.FirewallManager.Instance.Rules.Add(WindowsFirewallHelper.FirewallManager.Instance.CreateApplicationRule(
                    WindowsFirewallHelper.FirewallProfiles.Domain, "Gallery - Inbound", WindowsFirewallHelper.FirewallAction.Block, "/old/Gallery.exe"));
            }

            // Run twice to show that repeated creation leaves a single Allow rule of each name,
            // with the three seeded copies gone.
            firewall.CreateApplicationRule("Gallery", "/opt/Gallery/Gallery.exe");
            firewall.CreateApplicationRule("Gallery", "/opt/Gallery/Gallery.exe");

            FirewallRule[] rules = firewall.GetRules();
            Assert.Equal(FirewallRule.FirewallAction.Allow, Assert.Single(rules, rule => rule.Name == "Gallery - Inbound").Action);
            Assert.Single(rules, rule => rule.Name == "Gallery - Outbound");
        }
    }
}
