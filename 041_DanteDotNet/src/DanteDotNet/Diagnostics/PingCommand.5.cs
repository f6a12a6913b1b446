namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;

    using SolteRen;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.DanteDotNet.Diagnostics.Routing;

    /// <summary>Pings a device on the network with the specified name.</summary>
    /// <remarks>Rough and ready implementation, no validation of args/responses etc.</remarks>
    internal sealed class PingCommand : Command
    {
        /// <summary>
        /// Gets the definition of the command itself.
        /// </summary>
        public override Cmd Cmd
        {
            get { return new Cmd("PING", "Ping a Dante routing device", this.Run, CommonDiagnostics.MandatoryDeviceNameArg); }
        }

        /// <summary>
        /// Holds the target device so the asynchronous ping callback can name it in its reply.
        /// </summary>
        private sealed class PingReplyReporter
        {
            public PRIRORA.DanteDotNet.Routing.RoutingDevice PingDevice;
            public void ReportReply(SolteRen.PingRequest d)
            {
                Console.WriteLine($"Ping reply from {this.PingDevice.Names.ActualName}: {d.ErrorString}");
            }
        }

        /// <summary>
        /// Runs the command for the given args.
        /// </summary>
        /// <param name="args">Arguments for command.</param>
        private void Run(UserArgumentValues args)
        {
            var reporter = new PingReplyReporter();
            reporter.PingDevice = this.GetExistingDeviceFromArg(args);

            // Nothing is sent when no device is found for the argument.
            if (reporter.PingDevice == null)
            {
                return;
            }

            var ping = new PingRequest();
            // The callback is set before sending so a reply cannot arrive with no handler
            // attached.
            ping.Callback = reporter.ReportReply;
            reporter.PingDevice.Ping(ping);
        }
    }
}
