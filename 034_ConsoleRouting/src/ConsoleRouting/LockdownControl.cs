/*
 * Implements the LOCKDOWN console command and acts on what the user passed. With no domain
 * argument it lists every lockdown through LockdownTable. With a domain it resolves the name to an
 * Address, then either hands that address to LockdownController to change its lockdown or shows
 * its status through LockdownTable.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
	internal sealed class LockdownControl
	{
		private const string DomainArgument = "domain";

		private const string AddArgument = "add";

		private const string RemoveArgument = "remove";

		private const string ToggleArgument = "toggle";

		private readonly NetManager netManager;

		private readonly LockdownController controller;

		private readonly LockdownTable table;

		public LockdownControl(NetManager netManager)
		{
			this.netManager = netManager;
			controller = new LockdownController(netManager);
			table = new LockdownTable(netManager);
		}

		/// <summary>
		/// A new Cmd is built on each read of this property; Startup reads it once.
		/// </summary>
		public CmdBase Command => new Cmd("LOCKDOWN", "Puts domains under routing lockdown (NB: other causes of lockdown may apply).",
		                                  Execute,
		                                  new OptionalArgument(DomainArgument, "Identifies the domain to be queried or manipulated."),
		                                  new SwitchArgument('a', AddArgument, "Adds the specified domain to lockdown."),
		                                  new SwitchArgument('r', RemoveArgument, "Removes the specified domain from lockdown."),
		                                  new SwitchArgument('t', ToggleArgument, "Toggles the lockdown status of the specified domain."));

		private void Execute(UserArgumentValues arguments)
		{
			if (!arguments.GetValueForArgument(DomainArgument, out string userInput))
			{
				table.DisplayAll();
				return;
			}

			Address address = netManager.Domains.Resolve(userInput);
			// FullyMasked is treated as a failed resolution, and returning here keeps it away from
			// LockdownController, whose methods assert against it.
			if (address == Address.FullyMasked)
			{
				Console.WriteLine($"Failed to resolve \"{userInput}\" to a valid domain.");
				return;
			}

			// Switches are checked in the order add, remove, toggle, so if several are given only
			// the first one found takes effect; with none, the domain's status is displayed.
			if (arguments.ArgumentIsPresent(AddArgument))
			{
				controller.AddToLockdown(address);
			}
			else if (arguments.ArgumentIsPresent(RemoveArgument))
			{
				controller.RemoveFromLockdown(address);
			}
			else if (arguments.ArgumentIsPresent(ToggleArgument))
			{
				controller.ToggleLockdown(address);
			}
			else
			{
				table.DisplayDomain(address);
			}
		}
	}
}
