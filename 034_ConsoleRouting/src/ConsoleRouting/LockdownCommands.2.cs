/*
 * Defines the LOCKDOWN console command and dispatches it. With no domain argument it prints every
 * lockdown record. Otherwise it resolves the domain text to an address and applies the first
 * switch present, checking add, then remove, then toggle. If no switch is given, it prints that
 * domain's status. Changes go to LockdownActions and reports go to LockdownQuery.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
	/// <summary>
	/// Defines a bunch of commands.
	/// </summary>
	internal sealed class LockdownCommands
	{
		private const string DomainArgument = "domain";
		private const string AddSwitch = "add";
		private const string RemoveSwitch = "remove";
		private const string ToggleSwitch = "toggle";
		private readonly NetManager netManager;
		private readonly LockdownActions lockdownActions;
		private readonly LockdownQuery lockdownQuery;

		public LockdownCommands(NetManager netManager)
		{
			this.netManager = netManager;
			lockdownActions = new LockdownActions(netManager);
			lockdownQuery = new LockdownQuery(netManager);
		}

		public CmdBase LockdownCommand
		{
			get
			{
				// The domain argument is optional, and the three switches are not made mutually
				// exclusive here; ExecuteLockdown settles any conflict by the order in which it
				// checks them.
				return new Cmd("LOCKDOWN", "Puts domains under routing lockdown (NB: other causes of lockdown may apply).", ExecuteLockdown,
				new OptionalArgument(DomainArgument, "Identifies the domain to be queried or manipulated."),
				new SwitchArgument('a', AddSwitch, "Adds the specified domain to lockdown."),
				new SwitchArgument('r', RemoveSwitch, "Removes the specified domain from lockdown."),
				new SwitchArgument('t', ToggleSwitch, "Toggles the lockdown status of the specified domain."));
			}
		}

        /// <summary>
        /// Displays command output.
        /// </summary>
        private void ExecuteLockdown(UserArgumentValues arguments)
        {
            string domainText;
            if (arguments.GetValueForArgument(DomainArgument, out domainText) == false)
            {
                lockdownQuery.PrintAll();
                return;
            }

            Address address = netManager.Domains.Resolve(domainText);
            // FullyMasked is treated as a resolution failure, which also keeps the asserts in
            // LockdownActions against that value from firing.
            if (address == Address.FullyMasked)
            {
                System.Console.WriteLine(string.Format("Failed to resolve \"{0}\" to a valid domain.",
                domainText));
                return;
            }

            // Order matters: if both -a and -r are given, only Add runs.
            if (arguments.ArgumentIsPresent(AddSwitch)) { lockdownActions.Add(address);
            return; }
            if (arguments.ArgumentIsPresent(RemoveSwitch)) { lockdownActions.Remove(address);
            return; }
            if (arguments.ArgumentIsPresent(ToggleSwitch)) { lockdownActions.Toggle(address);
            return; }
            lockdownQuery.PrintDomain(address);
        }
	}
}
