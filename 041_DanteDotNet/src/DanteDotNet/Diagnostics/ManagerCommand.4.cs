/*
 * Adds a MANager console command that connects a short-lived ManagerClient to the ConMon Manager,
 * waits for it to become ready, optionally sets the active network interfaces, and prints the
 * manager state. The client is created, used and disposed within one command run. The Verbose
 * switch raises the shared trace level only for that run, and the earlier level is put back
 * afterwards.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;
using Client = PRIRORA.DanteDotNet.ConMon.Client;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class ManagerCommand : Command
    {
        private const string ClientName = "ConMon Manager Client diagnostics";
        private const string CommandName = "MANager";
        private const int ReadyTimeoutSeconds = 5;

        public ManagerCommand()
        {
        }

        public override CmdBase Cmd => new Cmd(CommandName,
            "Interact with the ConMon Manager; provide no args for status.", RunManager, SetActiveInterfacesArgument, VerboseArgument);

        private static readonly OptionalArgument SetActiveInterfacesArgument =
            new OptionalArgument("SetActiveInterfaces", "Set the active network interface(s); comma-separate in quotes, i.e. \"primary, secondary\".");

        private static readonly SwitchArgument VerboseArgument = new SwitchArgument('v', "Verbose", "Display verbose output.");

        /// <summary>
        /// Saves the trace level first so the finally block can restore it, whether the run ends
        /// normally, returns early after a readiness timeout, or throws.
        /// </summary>
        private void RunManager(UserArgumentValues args)
        {
            var oldLevel = Trace.Switch.Level;
            if (args.ArgumentIsPresent(VerboseArgument.Name))
            {
                Trace.Switch.Level = SourceLevels.Verbose;
            }

            try
            {
                using (var client = new ManagerClient(DapiEnvironmentAccessor.Instance.DapiEnvironment, Trace,
                    ClientName))
                {
                    client.ClientConnect();
                    // When the client is not ready in time, nothing is printed to the console; the
                    // failure goes only to the trace, as an error.
                    if (!WaitUntilReady(client))
                    {
                        return;
                    }

                    string interfaces;
                    // Input such as "primary, , secondary" yields primary and secondary; pieces
                    // are trimmed before empty ones are dropped.
                    if (args.GetValueForArgument(SetActiveInterfacesArgument.Name, out interfaces))
                    {
                        var avail =
                            interfaces.Split(',')
                                .Select(name => name.Trim())
                                .Where(name => name.Length > 0)
                                .ToArray();
                        Console.WriteLine("Setting interfaces to {0}...", avail.AsString(false, true, " "));
                        // An input of only commas or spaces leaves an empty array, which is still
                        // passed on.
                        client.SetActiveInterfaces(avail);
                    }

                    // Printing happens whether or not interfaces were set, so a bare command shows
                    // status.
                    ManagerPrinter.PrintManager(client);
                }
            }
            finally
            {
                Trace.Switch.Level = oldLevel;
            }
        }

        /// <summary>
        /// Polls IsReady once a second, and the elapsed-time check runs after each sleep. A client
        /// that is already ready returns true at once. One that never becomes ready returns false
        /// once more than 5000 ms have passed, after about six sleeps.
        /// </summary>
        private static bool WaitUntilReady(ManagerClient client)
        {
            var start = Environment.TickCount;
            while (!client.IsReady)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "Waiting for ConMon Manager Client to be ready...");
                Thread.Sleep(1000);
                if (Environment.TickCount - start <= 5000)
                {
                    continue;
                }
                Trace.TraceEvent(TraceEventType.Error, 0, "Failed to configure ConMon Manager Client in time.");
                return false;
            }
            return true;
        }
    }
}
