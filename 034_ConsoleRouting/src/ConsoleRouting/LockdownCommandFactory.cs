/*
 * Builds the LOCKDOWN console command and dispatches its parsed arguments. With no domain argument
 * it lists every lockdown. Otherwise it resolves the domain and either changes its diagnostic
 * lockdown through the toggler or reports its status through the reporter, and both helpers share
 * the NetManager passed in.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;

namespace ConsoleRouting
{
	internal sealed class LockdownCommandFactory
	{
		/// <summary>
		/// These names link the argument declarations in Command to the lookups in
		/// HandleLockdownCommand, so renaming one side alone breaks the lookup.
		/// </summary>
		private const string DomainArgument		= "domain";
		private const string AddSwitch		= "add";
		private const string RemoveSwitch	= "remove";
		private const string ToggleSwitch	= "toggle";

		private readonly NetManager _netManager;
		private readonly LockdownToggler _toggler;
		private readonly LockdownReporter _reporter;


		public LockdownCommandFactory(NetManager netManager)
		{
			_netManager = netManager;

			_toggler		= new LockdownToggler(netManager);
			_reporter = new LockdownReporter(netManager);
		}


		/// <summary>
		/// Each read builds a new Cmd bound to this factory's handler.
		/// </summary>
		public CmdBase Command
		{
			get
			{
				return new Cmd(
					"LOCKDOWN",
					"Puts domains under routing lockdown (NB: other causes of lockdown may apply).",
					HandleLockdownCommand,
					new OptionalArgument(
						DomainArgument,
						"Identifies the domain to be queried or manipulated."),
					new SwitchArgument(
						'a',
						AddSwitch,
						"Adds the specified domain to lockdown."),
					new SwitchArgument(
						'r',
						RemoveSwitch,
						"Removes the specified domain from lockdown."),
					new SwitchArgument(
						't',
						ToggleSwitch,
						"Toggles the lockdown status of the specified domain.")
				);
			}
		}

		private void HandleLockdownCommand(UserArgumentValues userArgs)
		{
			string id;
			if( !userArgs.GetValueForArgument(DomainArgument, out id) ) {
				_reporter.ShowAll();
				return;
			}

			Address address = _netManager.Domains.Resolve(id);
			if( address == Address.FullyMasked ) {
				Console.WriteLine("Failed to resolve \"" + id + "\" to a valid domain.");
				return;
			}

			// Only the first switch present is acted on, in the order add, remove, toggle, so
			// giving both -a and -r adds. With no switch, the domain's status is shown.
			if( userArgs.ArgumentIsPresent(AddSwitch) ) {
				_toggler.Add(address);
			} else if( userArgs.ArgumentIsPresent(RemoveSwitch) ) {
				_toggler.Remove(address);
			} else if( userArgs.ArgumentIsPresent(ToggleSwitch) ) {
				_toggler.Toggle(address);
			} else {
				_reporter.ShowDomain(address);
			}
		}
	}
}
