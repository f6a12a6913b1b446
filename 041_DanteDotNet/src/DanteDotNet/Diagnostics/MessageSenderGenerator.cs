/*
 * Defines a "SEND" command level whose four commands ask the ConMon client to transmit messages: a
 * broadcast and a multicast monitoring message, a unicast control message to a named device, and
 * an identify request. Broadcast and status share MonitoringMessageCommand, which checks the
 * channel, wraps the optional data in a TxMessage tagged with JalveVikId and submits it. Control
 * builds its own addressed TxMessage, and identify needs only a device name. Each submit result is
 * reported through StandardPrintResult. The response callbacks trace the request's ErrorString.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using static PRIRORA.DanteDotNet.Diagnostics.ConMon.Command;
using static PRIRORA.DanteDotNet.Diagnostics.CommonDiagnostics;
using Command = PRIRORA.DanteDotNet.Diagnostics.ConMon.Command;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal class SendCommandLevel : TemplateSettings<SendCommandLevel.SendCommand>
    {
        public abstract class SendCommand : Command
        {
            protected SendCommand() { }
        }

        public SendCommandLevel() { }

        public override CmdLevel FindDrive
        {
            get
            {
                return new CmdLevel("SEND", "Commands that send ConMon messages.");
            }
        }
    }

    /// <summary>
    /// This class is abstract and not exported, so it adds no command of its own. It only supplies
    /// SendMonitoringMessage to its exported subclasses.
    /// </summary>
    internal abstract class MonitoringMessageCommand : SendCommandLevel.SendCommand
    {
        protected MonitoringMessageCommand() : base() { }

        protected void SendMonitoringMessage(ChannelType channel, byte[] data)
        {
            // A warning is traced here and nothing is sent.
            if (channel == ChannelType.Unspecified)
            {
                // Neither BroadcastCommand nor StatusCommand passes Unspecified, so this branch is
                // reached only by a subclass that does.
                Trace.TraceEvent(TraceEventType.Warning, 0, "{0} is invalid for monitoring messages; message not sent.", channel);
                return;
            }

            // Monitoring messages are always sent with JalveVikId; the payload is the user's
            // optional data.
            var request = new TxMessageRequest(new TxMessage(JalveVikId, new MessagePayload(data)))
            {
                Callback = OnSendMonitoringMessageResponse
            };

            // Unlike the control message, this TxMessage is built without a device name, and the
            // channel is handed to RequestSendMonitoringMessage alongside the request.
            StandardPrintResult($"Request to send monitoring message on {channel} channel", Client.RequestSendMonitoringMessage(request, channel));
        }

        public static void OnSendMonitoringMessageResponse(TxMessageRequest request)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, $"Response to request to send monitoring message: {request.ErrorString}");
        }
    }

    [Export(typeof(SendCommandLevel.SendCommand))]
    internal class BroadcastCommand : MonitoringMessageCommand
    {
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    name: "BROADcast",
                    desc: "Send a broadcast message using Contoso vendor ID, optionally with data.",
                    handler: SendBroadcast,
                    args: OptionalDataArgument);
            }
        }

        private void SendBroadcast(UserArgumentValues args)
        {
            // The data argument is optional; whatever ExtractOptionalData returns becomes the
            // payload.
            SendMonitoringMessage(ChannelType.Broadcast, ExtractOptionalData(args));
        }
    }

    [Export(typeof(SendCommandLevel.SendCommand))]
    internal class StatusCommand : MonitoringMessageCommand
    {
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    name: "STATus",
                    desc: "Send a multicast status message using Contoso vendor ID, optionally with data.",
                    handler: SendStatus,
                    args: OptionalDataArgument);
            }
        }

        private void SendStatus(UserArgumentValues args)
        {
            // Identical to broadcast except that the channel is Multicast.
            SendMonitoringMessage(ChannelType.Multicast, ExtractOptionalData(args));
        }
    }

    /// <summary>
    /// Derives straight from SendCommand, so the channel check in MonitoringMessageCommand does not
    /// apply; the destination is a device name instead.
    /// </summary>
    [Export(typeof(SendCommandLevel.SendCommand))]
    internal class ControlCommand : SendCommandLevel.SendCommand
    {
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    name: "CONTrol",
                    desc: "Send a unicast control message using Contoso vendor ID, optionally with data.",
                    handler: SendControl,
                    args: new[] { MandatoryDeviceNameArg, OptionalDataArgument });
            }
        }

        private void SendControl(UserArgumentValues args)
        {
            var deviceName = ExtractMandatoryDeviceName(args);
            // A missing device name stops the command before any data is read or any request is
            // built.
            if (deviceName == null) return;

            var request = new TxMessageRequest(
                    new TxMessage(deviceName, JalveVikId, new MessagePayload(ExtractOptionalData(args))))
            { Callback = OnSendControlResponse };

            StandardPrintResult("Request to send control message to " + deviceName, Client.RequestSendControlMessage(request));
        }

        public static void OnSendControlResponse(TxMessageRequest request)
        {
            // The device name is read back from the request's message, so this static callback
            // needs no state of its own.
            Trace.TraceEvent(TraceEventType.Information, 0,
                "Response to request to send control message to " + request.Message.DestinationDeviceName + ": " + request.ErrorString);
        }
    }

    [Export(typeof(SendCommandLevel.SendCommand))]
    internal class IdentifyCommand : SendCommandLevel.SendCommand
    {
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    name: "IDentify",
                    desc: "Send an identification request to a device.",
                    handler: SendIdentify,
                    args: new[] { MandatoryDeviceNameArg });
            }
        }

        private void SendIdentify(UserArgumentValues args)
        {
            string deviceName = ExtractMandatoryDeviceName(args);
            if (deviceName == null) return;

            // No request object or callback is involved here; the identify call's result goes
            // straight to StandardPrintResult.
            StandardPrintResult("Request to send identify message to " + deviceName, Client.SendIdentifyMessage(deviceName));
        }
    }
}
