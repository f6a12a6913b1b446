using System;
using SolteRen.Xml;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.UtilsLib;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal class ContextStreamOutlineAttribute : Command
	{
		#region private

		private const string commandName = "MANager";
		private static readonly OptionalArgument setActiveInterfacesArgument = new OptionalArgument("SetActiveInterfaces", "Set the active network interface(s); comma-separate in quotes, i.e. \"primary, secondary\".");
		private static readonly SwitchArgument verboseArgument = new SwitchArgument('v', "Verbose", "Display verbose output.");

		/// <summary>
		/// Event handler that is called when the Manager command is ran.
		/// </summary>
		/// <param name="args">
		/// Arguments passed in from the command window. Includes parameters for this command.
		/// </param>
		private void Execute(UserArgumentValues args)
		{
			// Saved so the finally block can put the trace level back even when setting interfaces
			// throws.
			var previousLevel = Trace.Switch.Level;

			// Verbose tracing applies only for the span of this command.
			if (args.ArgumentIsPresent(verboseArgument.Name))
			{
				Trace.Switch.Level = System.Diagnostics.SourceLevels.Verbose;
			}

			try
			{
				string interfaceNames;
				// The manager client is disposed after printing, so each call opens and closes
				// its own connection.
				using (var conMonManagerClient = DanteAPI.CreateConMonManagerClientInstance())
				{
					// Without SetActiveInterfaces only the status is printed.
					if (args.GetValueForArgument(setActiveInterfacesArgument.Name, out interfaceNames))
					{
						// Entries are trimmed before empty ones are dropped; e.g. "primary, secondary"
						// gives ["primary", "secondary"].
						var interfaces = interfaceNames.Split(',').Select(entry => entry.Trim()).Where(entry => entry.Length > 0).ToArray();
						Console.WriteLine("Setting interfaces to {0}...", EnumerableExtensions.AsString(interfaces, false, true));
						conMonManagerClient.SetActiveInterfaces(interfaces);
					}
					ManagerPrinter.PrintManager(conMonManagerClient);
				}
			}
			finally
			{
				Trace.Switch.Level = previousLevel;   // Restore the original trace switch level.
			}
		}
		#endregion

		#region overriden

		

		/// <summary>
		/// <see cref="Command"/>
		/// </summary>
		public override CmdBase Cmd
		{
			get
			{
				return new Cmd(commandName,
				               "Interact with the ConMon Manager; provide no args for status.",
				               Execute,
				               setActiveInterfacesArgument, verboseArgument);
			}
		}
		#endregion
	}
}
