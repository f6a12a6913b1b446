/*
 * Provides the LOCKDOWN console command, which queries and edits the routing lockdown of domains.
 * The constructor creates an editor and a viewer that share the network manager. Execute reads the
 * optional domain argument, resolves it to an address, and then either changes its lockdown
 * through the editor or shows it through the viewer.
 */
using System;
using PRIRORA.CmdInterp;
using SolraLor = PRIRORA.SolraLor;

namespace ConsoleRouting
{
	internal sealed class LockdownCommand
	{
		#region Construction

		public LockdownCommand (SolraLor.NetManager netManager)
		{
			this.netManager = netManager;
			editor = new LockdownEditor (netManager);
			viewer = new LockdownViewer (netManager);
		}

		#endregion Construction

		#region Command Processing

		/// <summary>
		///	Gets the command that routing lockdown is implemented under.
		/// </summary>
		public CmdBase Command => new Cmd (
				"LOCKDOWN",
				"Puts domains under routing lockdown (NB: other causes of lockdown may apply).",
				Execute,
				new OptionalArgument (
					DomainArgument,
					"Identifies the domain to be queried or manipulated."
					),
				new SwitchArgument (
					'a', AddSwitch,
					"Adds the specified domain to lockdown."
					),
				new SwitchArgument (
					'r', RemoveSwitch,
					"Removes the specified domain from lockdown."
					),
				new SwitchArgument (
					't', ToggleSwitch,
					"Toggles the lockdown status of the specified domain."
					)
				);

		/// <summary>
		///	Controls the routing lockdown feature.
		/// </summary>
		private void Execute (
			UserArgumentValues arguments
			)
		{
			// Read COMMAND data.
			string domain;
			// Without a domain argument every locked-down domain is listed and all switches are
			// ignored.
			if (!arguments.GetValueForArgument (LockdownCommand.DomainArgument, out domain))
			{
				viewer.ShowAll ();
				return;
			}
			SolraLor.Address address = netManager.Domains.Resolve (domain);
			// Resolve returns FullyMasked when the name does not match a domain, so the editor and
			// viewer only ever receive real addresses.
			if (address == SolraLor.Address.FullyMasked)
			{
				Console.WriteLine ("Failed to resolve \"" + domain + "\" to a valid domain.");
				return;
			}
			// Perform COMMAND.
			if (arguments.ArgumentIsPresent (LockdownCommand.AddSwitch))
			{
				// The switches are checked in a fixed order (add, remove, toggle), so only the
				// first one present takes effect. For example, with both remove and toggle given,
				// only the removal runs.
				editor.AddLockdown (address);
			}
			else if (arguments.ArgumentIsPresent (LockdownCommand.RemoveSwitch))
			{
				editor.RemoveLockdown (address);
			}
			else if (arguments.ArgumentIsPresent (LockdownCommand.ToggleSwitch))
			{
				editor.ToggleLockdown (address);
			}
			else
			{
				viewer.Show (address);
			}
		}

		#endregion Command Processing

		#region Attributes

		/// <summary>
		/// These names link the argument definitions in Command to the lookups in Execute, so each
		/// pair must stay identical.
		/// </summary>
		private const string DomainArgument = "domain";
		private const string AddSwitch = "add";
		private const string RemoveSwitch = "remove";
		private const string ToggleSwitch = "toggle";
		private readonly SolraLor.NetManager netManager;
		private readonly LockdownEditor editor;
		private readonly LockdownViewer viewer;

		#endregion Attributes
	}
}
