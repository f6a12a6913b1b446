/*
 * Provides a ConMon command that prints the ConMon Manager's status or, given a comma-separated
 * interface list, configures the active network interfaces and then prints the resulting status.
 * Each run creates a fresh manager client from DanteAPI inside a using block, so it is disposed
 * right after printing. The Verbose switch raises the shared Trace switch to Verbose for that one
 * call only.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [System.ComponentModel.Composition.Export(typeof(PRIRORA.DanteDotNet.Diagnostics.ConMon.Command))]
    internal class ManagerCommand : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
    {
        const string CommandName = "MANager";


        /// <summary>
        /// Kept static so the same argument object both defines the command and supplies the Name
        /// used to read its value back.
        /// </summary>
        static readonly OptionalArgument SetActiveInterfacesArgument =
            new OptionalArgument("SetActiveInterfaces", "Set the active network interface(s); comma-separate in quotes, i.e. \"primary, secondary\".");

        static readonly SwitchArgument VerboseArgument =
            new SwitchArgument('v', "Verbose", "Display verbose output.");


        public ManagerCommand()
        {
        }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(CommandName, "Interact with the ConMon Manager; provide no args for status.", InteractWithManager, SetActiveInterfacesArgument, VerboseArgument);
            }
        }

        void InteractWithManager(UserArgumentValues args)
        {
            // Captured before any change so the finally block can put it back on every exit path;
            // without Verbose, restoring it changes nothing.
            System.Diagnostics.SourceLevels oldLevel = Trace.Switch.Level;

            if (args.ArgumentIsPresent(VerboseArgument.Name))
            {
                Trace.Switch.Level = System.Diagnostics.SourceLevels.Verbose;
            }

            try
            {
                // Without the interface argument only the status is printed, and the trace level
                // change is undone.
                if (!args.GetValueForArgument(SetActiveInterfacesArgument.Name, out string interfaceString))
                {
                    using (var statusManager = DanteAPI.CreateConMonManagerClientInstance())
                    {
                        ManagerPrinter.PrintManager(statusManager);
                    }

                    return;
                }

                using (var manager = DanteAPI.CreateConMonManagerClientInstance())
                {
                    // Pieces are trimmed before empty ones are dropped, so "a, ,b" gives "a", "b".
                    string[] interfaces = interfaceString.Split(',')
                        .Select(iface => iface.Trim())
                        .Where(iface => iface.Length > 0)
                        .ToArray();

                    Console.WriteLine("Setting interfaces to {0}...", interfaces.AsString(false, true, " "));
                    // The names go to ConfigureInterfaces in the order typed. Input made only of
                    // commas and spaces gives an empty array, which is still passed on and then
                    // printed as the new status.
                    manager.ConfigureInterfaces(interfaces);
                    ManagerPrinter.PrintManager(manager);
                }
            }
            finally
            {
                Trace.Switch.Level = oldLevel;
            }
        }
    }
}
