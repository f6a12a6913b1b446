/*
 * Defines the LOCKDOWN console command and dispatches each call. Without a domain argument it
 * lists every locked-down address. With one, it resolves the name and then adds, removes, toggles
 * or lists that single domain. The provider and the lister are created once in the constructor and
 * share the same NetManager.
 */
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;

namespace ConsoleRouting
{
    /// <summary>
    /// Console command set for the 'LOCKDOWN' mechanism.
    /// </summary>
    internal sealed class LockdownCommands
    {
        private const string DomainArgument = "domain";
        private const string AddSwitch = "add";
        private const string RemoveSwitch = "remove";
        private const string ToggleSwitch = "toggle";
        private readonly NetManager netManager;
        private readonly DiagnosticLockdownProvider lockdownProvider;
        private readonly LockdownLister lockdownLister;


        public LockdownCommands(NetManager netManager)
        {
            this.netManager = netManager;
            lockdownProvider = new DiagnosticLockdownProvider(netManager);
            lockdownLister = new LockdownLister(netManager);
        }


        /// <summary>
        /// Each read builds a new Cmd, and every one of them is bound to this instance's Execute.
        /// </summary>
        public CmdBase Command
        {
            get
            {
                return new Cmd("LOCKDOWN", "Puts domains under routing lockdown (NB: other causes of lockdown may apply).",
                               Execute,
                               new OptionalArgument(DomainArgument, "Identifies the domain to be queried or manipulated."),
                               new SwitchArgument('a', AddSwitch, "Adds the specified domain to lockdown."),
                               new SwitchArgument('r', RemoveSwitch, "Removes the specified domain from lockdown."),
                               new SwitchArgument('t', ToggleSwitch, "Toggles the lockdown status of the specified domain."));
            }
        }


        private void Execute(UserArgumentValues arguments)
        {
            string s;
            // A false result means the optional domain argument was omitted, so the whole registry
            // is listed instead.
            if (!arguments.GetValueForArgument(DomainArgument, out s))
            {
                lockdownLister.ListAll();

                return;
            }

            Address address = netManager.Domains.Resolve(s);

            // Resolve reports failure as Address.FullyMasked, and returning here keeps such a
            // value away from the provider's asserts.
            if (address == Address.FullyMasked)
            {
                System.Console.WriteLine("Failed to resolve \"" + s + "\" to a valid domain.");

                return;
            }

            // The switches are checked in a fixed order of add, remove, then toggle, so only the
            // first one present acts. For example, "-r -t" removes. With no switch, the single
            // domain is listed.
            if (arguments.ArgumentIsPresent(AddSwitch)) lockdownProvider.Add(address);
            else if (arguments.ArgumentIsPresent(RemoveSwitch)) lockdownProvider.Remove(address);
            else if (arguments.ArgumentIsPresent(ToggleSwitch)) lockdownProvider.Toggle(address);
            else lockdownLister.ListDomain(address);
        }
    }
}
