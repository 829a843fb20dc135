/*
 * Contract for adding a program's allow rules and reading all rules.
 */
namespace FirewallLibrary
{
    public interface IFirewallFacade
    {
        void CreateApplicationRule(string name, string fileName);
        FirewallRule[] GetRules();
    }
}
