/*
 * Implements the MANager command, which talks to the ConMon Manager through a short-lived client.
 * With no SetActiveInterfaces argument, it prints the manager status. With that argument, it
 * splits the comma-separated list, sets those interfaces active and prints the status after the
 * change. The -v switch raises the global trace level to Verbose for this run only, and the
 * earlier level is restored however the command ends.
 */
using System;
using System.Diagnostics;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class ManagerCommand : Command
    {
        private const string managerCmdName = "MANager";

        public ManagerCommand()
        {
        }

        public override CmdBase Cmd =>
            new Cmd(managerCmdName, "Interact with the ConMon Manager; provide no args for status.", SetInterfaceCommand,
                    interfacesArgument, verboseSwitch);

        private void SetInterfaceCommand(UserArgumentValues values)
        {
            // The earlier level is saved here so the finally block can restore it. Despite its
            // name, this variable holds a trace level, not a flag.
            var verboseEnabled = Trace.Switch.Level;

            if (values.ArgumentIsPresent(verboseSwitch.Name))
                Trace.Switch.Level = SourceLevels.Verbose;
            try
            {
                // Without SetActiveInterfaces nothing is changed; only the status is printed.
                if (!values.GetValueForArgument(interfacesArgument.Name, out string csv))
                {
                    // The using block disposes each client once printing is done, even if printing
                    // throws.
                    using (ConMonManagerClient statusClient = DanteAPI.CreateConMonManagerClientInstance())
                        ManagerPrinter.PrintManager(statusClient);
                    return;
                }

                using (ConMonManagerClient pmmClient = DanteAPI.CreateConMonManagerClientInstance())
                {
                    // Entries are trimmed before empty ones are removed, so an entry of only spaces
                    // is dropped; "a, b" becomes ["a", "b"].
                    var networks = csv.Split(',')
                                       .Select(n => n.Trim())
                                       .Where(n => n.Length > 0)
                                       .ToArray();

                    // A value made only of commas or spaces leaves an empty array, which is still
                    // passed to SetActiveInterfaces.
                    Console.WriteLine("Setting interfaces to {0}...", networks.AsString(false, true));
                    pmmClient.SetActiveInterfaces(networks);
                    ManagerPrinter.PrintManager(pmmClient);
                }
            }
            finally
            {
                Trace.Switch.Level = verboseEnabled;
            }
        }

        /// <summary>
        /// Both argument objects are static, so the same instances define the command and supply
        /// the names used to look up parsed values.
        /// </summary>
        private static readonly SwitchArgument verboseSwitch =
            new SwitchArgument('v', "Verbose", "Display verbose output.");

        private static readonly OptionalArgument interfacesArgument =
            new OptionalArgument("SetActiveInterfaces",
                                 "Set the active network interface(s); comma-separate in quotes, i.e. \"primary, secondary\".");
    }
}
