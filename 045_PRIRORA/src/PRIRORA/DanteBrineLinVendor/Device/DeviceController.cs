/*
 * Turns device requests into control messages: each method has the MessageComposer singleton build
 * the message details from the device name and its arguments, wraps them in a TxMessageRequest and
 * hands that to the ConMon client.
 */
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;
using static PRIRORA.DanteBrineLinVendor.Implementation.Constants;
using PRIRORA.DanteBrineLinVendor.Implementation.Messaging;
using PRIRORA.UtilsLib;
using Client = PRIRORA.DanteDotNet.ConMon.Client;

namespace PRIRORA.DanteBrineLinVendor.Device
{
    /// <summary>
    /// A class to send messages to a Device.
    /// </summary>
    public sealed class DeviceController
    {
        /// <summary>
        /// Set once in the constructor and asserted non-null there; every send goes through this
        /// client.
        /// </summary>
        private readonly Client conMonClient;

        internal DeviceController(Client conMonClient)
        {
            PriroraAssert.Assert(conMonClient != null, "conMonClient != null");
            this.conMonClient = conMonClient;
        }

        internal void SendStatusRequest(string deviceName)
        {
            // Each method passes a fixed string matching its own name along with the device name;
            // only the status request carries no command or value.
            var details = MessageComposer.Instance.ComposeStatusRequest("RequestDeviceStatus", deviceName);
            var request = new TxMessageRequest(details);

            this.conMonClient.RequestSendControlMessage(request, false);
        }

        internal void SendDeviceAction(string deviceName, Command command)
        {
            var details = MessageComposer.Instance.ComposeDeviceAction(command, "SendDeviceAction", deviceName);
            var request = new TxMessageRequest(details);

            this.conMonClient.RequestSendControlMessage(request, false);
        }

        internal void SendDeviceCommand(string deviceName, Command command, short value)
        {
            var details = MessageComposer.Instance.ComposeDeviceCommand(command, value, "SendDeviceCommand", deviceName);
            var request = new TxMessageRequest(details);

            this.conMonClient.RequestSendControlMessage(request, false);
        }

        internal void SendChannelCommand(string deviceName, Command command, byte channel, byte value)
        {
            // The channel number and value are passed through as single bytes, so each is limited
            // to 0 to 255.
            var details = MessageComposer.Instance.ComposeChannelCommand(
                command,
                channel,
                value,
                "SendChannelCommand",
                deviceName);

            var request = new TxMessageRequest(details);

            this.conMonClient.RequestSendControlMessage(request, false);
        }
    }
}
