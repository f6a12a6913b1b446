/*
 * Implements a MANager command that connects a short-lived ManagerClient, waits for it to report
 * ready, optionally sets its active interfaces and then prints its status. HandleCommand owns the
 * whole sequence: it may raise the trace level, creates and disposes the client, and restores the
 * level afterwards, while WaitForReady supplies the polling timeout.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    class ManagerCommand : Command
    {
        const string clientName = "ConMon Manager Client diagnostics";
        const string commandName = "MANager";

        private static readonly OptionalArgument setActiveInterfacesArgument = new OptionalArgument(
            "SetActiveInterfaces",
            "Set the active network interface(s); comma-separate in quotes, " +
                "i.e. \"primary, secondary\".");

        private static readonly SwitchArgument verboseArgument = new SwitchArgument(
            'v',
            "Verbose",
            "Display verbose output.");

        public ManagerCommand()
        {
        }

        public override CmdBase Cmd => new Cmd(commandName, "Interact with the ConMon Manager; provide no args for status.", this.HandleCommand, setActiveInterfacesArgument, verboseArgument);

        void HandleCommand(UserArgumentValues args)
        {
            // The level is saved before the verbose switch raises it so the finally block can put
            // it back, including on the early return taken when the client never becomes ready.
            var previousLevel = Trace.Switch.Level;
            if (args.ArgumentIsPresent(verboseArgument.Name))
            {
                Trace.Switch.Level = SourceLevels.Verbose;
            }

            try
            {
                using (var client = new ManagerClient(
                    (SolteRen.DapiEnvironment)DapiEnvironmentAccessor.Instance.DapiEnvironment,
                    Trace,
                    clientName))
                {
                    // ClientConnect runs before the readiness wait, and if WaitForReady gives up,
                    // the using block still disposes the client.
                    client.ClientConnect();
                    if (!WaitForReady(client))
                    {
                        return;
                    }

                    string interfaceList;
                    if (args.GetValueForArgument(setActiveInterfacesArgument.Name, out interfaceList))
                    {
                        // Empty entries are dropped after trimming: "primary, , secondary" becomes
                        // ["primary", "secondary"], while an empty string yields an empty array
                        // that is still passed to SetActiveInterfaces.
                        var interfaces = interfaceList.Split(',').Select(name => name.Trim()).Where(name => name.Length > 0).ToArray();
                        Console.WriteLine("Setting interfaces to {0}...", interfaces.AsString(quoteStrings: true));
                        client.SetActiveInterfaces(interfaces);
                    }

                    ManagerPrinter.PrintManager(client);
                }
            }
            finally
            {
                Trace.Switch.Level = previousLevel;
            }
        }

        /// <summary>
        /// Polls IsReady once per second and gives up once more than 5000 ms have passed since the
        /// first check, so a client that never becomes ready costs about five to six seconds before
        /// false is returned.
        /// </summary>
        static bool WaitForReady(ManagerClient client)
        {
            var start = Environment.TickCount;
            while (!client.IsReady)
            {
                Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Waiting for ConMon Manager Client to be ready...");
                System.Threading.Thread.Sleep(1000);
                if (Environment.TickCount - start > 5000)
                {
                    Trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Failed to configure ConMon Manager Client in time.");
                    return false;
                }
            }

            return true;
        }
    }
}
