/*
 * Provides the ConMon Manager console command. With no SetActiveInterfaces value it prints the
 * manager status; otherwise it sets the active network interfaces from a comma-separated list and
 * then prints the status. Each path creates its own manager client through DanteAPI and disposes
 * it when done. The Verbose switch raises the global trace level for this command only.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Development-time feature for ad-hoc technical testing.
    /// </summary>
    internal class DeviceResolver : Command
    {
        private const string CommandName = "MANager";
        /// <summary>
        /// The value is a single string that InteractWithManager splits on commas, so "primary,
        /// secondary" becomes the two names "primary" and "secondary".
        /// </summary>
        private static readonly OptionalArgument SetActiveInterfacesArgument = new OptionalArgument(
            "SetActiveInterfaces",
            "Set the active network interface(s); comma-separate in quotes, i.e. \"primary, secondary\".");
        private static readonly SwitchArgument VerboseArgument = new SwitchArgument(
            'v',
            "Verbose",
            "Display verbose output.");

        public DeviceResolver() { }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    CommandName,
                    "Interact with the ConMon Manager; provide no args for status.",
                    this.InteractWithManager,
                    SetActiveInterfacesArgument,
                    VerboseArgument);
            }
        }

        private void InteractWithManager(UserArgumentValues arguments)
        {
            // The previous level is saved so the finally block can restore it; without that, one
            // verbose run would leave Trace.Switch at Verbose for every later command.
            var oldLevel = Trace.Switch.Level;
            if (arguments.ArgumentIsPresent(VerboseArgument.Name))
            {
                Trace.Switch.Level = SourceLevels.Verbose;
            }

            try
            {
                // Without SetActiveInterfaces the command only prints the manager status, and the
                // finally block still restores the trace level.
                if (!arguments.GetValueForArgument(SetActiveInterfacesArgument.Name, out string interfacesString))
                {
                    using (var statusClient = DanteAPI.CreateConMonManagerClientInstance())
                    {
                        ManagerPrinter.PrintManager(statusClient);
                    }

                    return;
                }

                using (var managerClient = DanteAPI.CreateConMonManagerClientInstance())
                {
                    // The filter removes entries that are empty after trimming, so "a, ,b"
                    // gives no empty name from " ".
                    string[] interfaces = interfacesString
                        .Split(',')
                        .Select(name => name.Trim())
                        .Where(name => name.Length > 0)
                        .ToArray();

                    Console.WriteLine(
                        "Setting interfaces to {0}...",
                        interfaces.AsString(false, true, @" "));
                    managerClient.SetActiveInterfaces(interfaces);

                    // Fetch information from the ConMon Manager.
                    ManagerPrinter.PrintManager(managerClient);
                }
            }
            finally
            {
                // This runs on every exit, including the early return after printing the status
                // and any exception thrown by the manager client.
                Trace.Switch.Level = oldLevel;
            }
        }
    }
}
