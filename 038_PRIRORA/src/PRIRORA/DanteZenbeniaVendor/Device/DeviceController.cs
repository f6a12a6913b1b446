/*
 * Turns device requests into vendor control messages built by the shared MessageComposer, wraps
 * each one in a TxMessageRequest and sends it through the injected connection-monitoring client.
 */
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteZenbeniaVendor.Implementation.Messaging;
using PRIRORA.UtilsLib;
using Client = PRIRORA.DanteDotNet.ConMon.Client;

namespace PRIRORA.DanteZenbeniaVendor.Device
{
    public sealed class DeviceController
    {
        private readonly Client conMonClient;

        public DeviceController(Client conMonClient)
        {
            PriroraAssert.Assert(conMonClient != null, "conMonClient != null");
            this.conMonClient = conMonClient;
        }

        internal void RequestDeviceStatus(string deviceName)
        {
            var request = new TxMessageRequest(MessageComposer.Instance.ComposeStatusRequest("RequestDeviceStatus", deviceName));
            conMonClient.RequestSendControlMessage(request, false);
        }

        internal void SendChannelSetCommand(string deviceName, byte channel, ushort gain, bool pad, bool phantom)
        {
            // Casts to the SolteRen client to read that client's own Dante device id bytes for the
            // command; if InstanceId is null, null bytes are passed to the composer.
            var deviceIdBytes = ((SolteRen.ConMon.Client)conMonClient).InstanceId?.DanteDeviceId.Bytes;
            var request = new TxMessageRequest(MessageComposer.Instance.ComposeChannelSetCommand(channel, gain, pad, phantom, deviceIdBytes, "SendChannelSetCommand", deviceName));
            conMonClient.RequestSendControlMessage(request, false);
        }

    }
}
