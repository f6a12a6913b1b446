/*
 * Defines an "RXMONitoring" command level with START and STOP commands that turn reception of
 * monitoring messages on or off for one channel type and direction. Both commands parse the two
 * mandatory arguments. They then submit a MonitoringMessageRequest through the same
 * RequestReceiveMonitoringMessages call, with its boolean set to true to start and false to stop.
 * A small per-call handler object carries a description string into the response callback, so the
 * traced response names the channel and direction that were requested.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using static PRIRORA.DanteDotNet.Diagnostics.ConMon.Command;
using Command = PRIRORA.DanteDotNet.Diagnostics.ConMon.Command;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal class RxMonitoringCommandLevel : TemplateSettings<RxMonitoringCommandLevel.RxMonitoringCommand>
    {
        public abstract class RxMonitoringCommand : Command
        {
            protected RxMonitoringCommand() { }
        }

        public RxMonitoringCommandLevel() { }

        public override CmdLevel FindDrive
        {
            get
            {
                return new CmdLevel("RXMONitoring", "Commands that configure the reception of monitoring messages.");
            }
        }
    }

    [Export(typeof(RxMonitoringCommandLevel.RxMonitoringCommand))]
    internal class StartCommand : RxMonitoringCommandLevel.RxMonitoringCommand
    {
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    name: "START",
                    desc: "Start receiving inbound/outbound monitoring messages",
                    handler: StartReceiving,
                    args: new[] { MandatoryChannelTypeArg, MandatoryChannelDirectionArg });
            }
        }

        private void StartReceiving(UserArgumentValues args)
        {
            // The handler is created before parsing; if either argument is missing, the method
            // returns and the handler is simply dropped.
            var handler = new StartResponseHandler();

            ChannelType channel;
            if (!ExtractChannelType(args, out channel))
                return;

            ChannelDirection direction;
            if (!ExtractChannelDirection(args, out direction))
                return;

            // This must be set before the request is submitted, because the callback reads it. For
            // example, channel Multicast yields "<direction> Multicast monitoring messages".
            handler.description = $"{direction} {channel} monitoring messages";

            // The value true asks to start receiving; StopCommand sends the same request type with
            // false.
            var request = new MonitoringMessageRequest(channel, direction, true)
            {
                Callback = handler.OnResponse
            };

            // The returned boolean is traced as accepted or rejected; the request's ErrorString is
            // traced separately by handler.OnResponse.
            if (Client.MessagingConfiguration.RequestReceiveMonitoringMessages(request))
                Trace.TraceEvent(TraceEventType.Information, 0, "Request to start receiving " + handler.description + " accepted");
            else
                Trace.TraceEvent(TraceEventType.Error, 0, "Request to start receiving " + handler.description + " rejected.");
        }

        /// <summary>
        /// Each call gets its own instance, so responses to different START commands keep their own
        /// descriptions.
        /// </summary>
        private sealed class StartResponseHandler
        {
            public string description;

            public StartResponseHandler() { }

            internal void OnResponse(MonitoringMessageRequest request)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to start receiving " + description + ": " + request.ErrorString);
            }
        }
    }

    [Export(typeof(RxMonitoringCommandLevel.RxMonitoringCommand))]
    internal class StopCommand : RxMonitoringCommandLevel.RxMonitoringCommand
    {
        public StopCommand() : base() { }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    name: "STOP",
                    desc: "Stop receiving inbound/outbound monitoring messages",
                    handler: StopReceiving,
                    args: new[] { MandatoryChannelTypeArg, MandatoryChannelDirectionArg });
            }
        }

        private void StopReceiving(UserArgumentValues args)
        {
            var handler = new StopResponseHandler();

            ChannelType channel;
            if (!ExtractChannelType(args, out channel))
                return;

            ChannelDirection direction;
            if (!ExtractChannelDirection(args, out direction))
                return;

            handler.description = $"{direction} {channel} monitoring messages";

            // The value false asks for reception to stop. The rest mirrors StartReceiving,
            // including Error-level tracing of a rejection.
            var request = new MonitoringMessageRequest(channel, direction, false)
            {
                Callback = handler.OnResponse
            };

            if (Client.MessagingConfiguration.RequestReceiveMonitoringMessages(request))
                Trace.TraceEvent(TraceEventType.Information, 0, "Request to stop receiving " + handler.description + " accepted");
            else
                Trace.TraceEvent(TraceEventType.Error, 0, "Request to stop receiving " + handler.description + " rejected.");
        }

        /// <summary>
        /// Same role as StartResponseHandler, differing only in the wording of the traced response.
        /// </summary>
        private sealed class StopResponseHandler
        {
            public string description;

            public StopResponseHandler() : base() { }

            internal
            void OnResponse(MonitoringMessageRequest request)
            {
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "Response to request to stop receiving " + description + ": " + request.ErrorString);
            }
        }
    }
}
