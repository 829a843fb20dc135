/*
 * Wraps the WindowsFirewallHelper singleton manager to add allow rules for a program and to list
 * every rule as a FirewallRule; both methods rethrow any failure as a FirewallException.
 */
using System;
using System.Linq;
using WindowsFirewallHelper;

namespace FirewallLibrary
{
    public class FirewallFacade : IFirewallFacade
    {
        /// <summary>
        /// Creates an inbound and an outbound allow rule for fileName and replaces any rules
        /// already named '{name} - Inbound' or '{name} - Outbound', so repeat calls leave one pair.
        /// </summary>
        public void CreateApplicationRule(string name, string fileName)
        {
            try
            {
                var from = FirewallManager.Instance.CreateApplicationRule(FirewallManager.Instance.GetProfile().Type, $"{name} - Inbound", WindowsFirewallHelper.FirewallAction.Allow, fileName);
                var to = FirewallManager.Instance.CreateApplicationRule(FirewallManager.Instance.GetProfile().Type, $"{name} - Outbound", WindowsFirewallHelper.FirewallAction.Allow, fileName);

                from.Direction = WindowsFirewallHelper.FirewallDirection.Inbound;
                to.Direction = WindowsFirewallHelper.FirewallDirection.Outbound;
                // Covers Private and Public networks, with Domain left out.
                from.Profiles = WindowsFirewallHelper.FirewallProfiles.Private | WindowsFirewallHelper.FirewallProfiles.Public;
                to.Profiles = WindowsFirewallHelper.FirewallProfiles.Private | WindowsFirewallHelper.FirewallProfiles.Public;

                // Where is lazy, so each Count() and ElementAt() below re-runs the name match
                // against the current rules.
                var fromRule = FirewallManager.Instance.Rules.Where(x => x.Name == $"{name} - Inbound");
                if (fromRule is null || fromRule.Count() == 0)
                {
                    FirewallManager.Instance.Rules.Add(from);
                }
                else
                {
                    // Going from the last match down keeps i valid as matches disappear: with 3
                    // matches it removes index 2, then 1, then 0.
                    for (var i = fromRule.Count() - 1; i >= 0; i--)
                    {
                        FirewallManager.Instance.Rules.Remove(fromRule.ElementAt(i));
                    }
                    FirewallManager.Instance.Rules.Add(from);
                }

                var toRule = FirewallManager.Instance.Rules.Where(x => x.Name == $"{name} - Outbound");
                if (toRule is null || toRule.Count() == 0)
                {
                    FirewallManager.Instance.Rules.Add(to);
                }
                else
                {
                    // Same replacement as for the inbound rule.
                    for (var i = toRule.Count() - 1; i >= 0; i--)
                    {
                        FirewallManager.Instance.Rules.Remove(toRule.ElementAt(i));
                    }
                    FirewallManager.Instance.Rules.Add(to);
                }
            }
            catch (Exception e)
            {
                throw FirewallException.FromException(e);
            }
        }

        public FirewallRule[] GetRules()
        {
            try
            {
                // ToList snapshots the rules before each one is converted.
                return FirewallManager.Instance.Rules.ToList().Select(rule => FirewallRule.FromRule(rule)).ToArray();
            }
            catch (Exception e)
            {
                throw FirewallException.FromException(e);
            }
        }
    }
}
