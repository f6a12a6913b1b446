/*
 * Backs the LOCKDOWN console command. It reads the optional domain argument and resolves it to an
 * address, then either changes that domain's diagnostic lockdown through the lockdown manager or
 * prints lockdown records through the reporter. Without a domain it prints every record; with a
 * domain but no switch it prints that domain's status.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.ConsoleRouting.Diagnostics;
using PRIRORA.SolraLor;

namespace ConsoleRouting
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ICommand))]
	internal sealed class LockdownCommand : ICommand
	{
		private const string DomainArgument = "domain";

		private const string AddArgument = "add";

		private const string RemoveArgument = "remove";

		private const string ToggleArgument = "toggle";

		[ImportingConstructor]
		private LockdownCommand(NetManager netManager, DiagnosticLockdownManager lockdownManager, LockdownReporter reporter)
		{
			this.netManager = netManager;
			this.lockdownManager = lockdownManager;
			this.reporter = reporter;
		}

		/// <summary>
		/// Each read builds a new command object, which DiagnosticCommandRegistration reads once
		/// for each command.
		/// </summary>
		public CmdBase Cmd => new Cmd("LOCKDOWN", "Puts domains under routing lockdown (NB: other causes of lockdown may apply).", new CmdArgsDelegate(this.Execute), new Argument[]
		{
			new OptionalArgument(DomainArgument, "Identifies the domain to be queried or manipulated.", new object[0]),
			new SwitchArgument('a', AddArgument, "Adds the specified domain to lockdown.", new object[0]),
			new SwitchArgument('r', RemoveArgument, "Removes the specified domain from lockdown.", new object[0]),
			new SwitchArgument('t', ToggleArgument, "Toggles the lockdown status of the specified domain.", new object[0])
		});

		private void Execute(UserArgumentValues args)
		{
			string domainString;
			if (!args.GetValueForArgument(DomainArgument, out domainString))
			{
				this.reporter.PrintAll();
				return;
			}
			Address address = this.netManager.Domains.Resolve(domainString);
			// FullyMasked is the value that counts as a failed resolution here, so nothing is
			// changed or printed beyond the error.
			if (address == Address.FullyMasked)
			{
				Console.WriteLine("Failed to resolve \"{0}\" to a valid domain.", domainString);
				return;
			}
			// The switches are checked in the order add, remove, toggle and only the first one
			// present takes effect. For example, "-a -r" only adds.
			if (args.ArgumentIsPresent(AddArgument))
			{
				this.lockdownManager.Add(address);
				return;
			}
			if (args.ArgumentIsPresent(RemoveArgument))
			{
				this.lockdownManager.Remove(address);
				return;
			}
			if (args.ArgumentIsPresent(ToggleArgument))
			{
				this.lockdownManager.Toggle(address);
				return;
			}
			this.reporter.Print(address);
		}

		private readonly NetManager netManager;

		private readonly DiagnosticLockdownManager lockdownManager;

		private readonly LockdownReporter reporter;
	}
}
