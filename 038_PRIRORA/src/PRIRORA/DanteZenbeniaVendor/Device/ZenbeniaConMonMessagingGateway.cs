using System.Linq;
using System.Diagnostics;
using SolteRen;
using PRIRORA.UtilsLib;
using PRIRORA.DanteZenbeniaVendor.Implementation;
using PRIRORA.DanteDotNet.ConMon;

namespace PRIRORA.DanteZenbeniaVendor.Device
{
    /// <summary>
    /// Routes vendor messages from the shared handler to every matching device and builds the
    /// Zenbenia controller and device for each client.
    /// </summary>
    public class ZenbeniaConMonMessagingGateway : ConMonMessagingGateway<DeviceController>
    {
        public ZenbeniaConMonMessagingGateway()
        {
            // Subscribes to a singleton event and never unsubscribes, so the handler keeps this
            // gateway alive.
            Implementation.Messaging.MessageHandler.Instance.ReceivedMessage += MessageHandler_ReceivedMessage;
        }

        private void MessageHandler_ReceivedMessage(object sender, DeviceMessageEventArgs e)
        {
            var deviceId = e.DeviceId;

            ZenbeniaConMonDevice[] devices;
            lock (m_lock)
            {
                // One id can map to several devices; only Zenbenia devices are kept, and the array
                // is copied under the lock so forwarding happens outside it.
                devices = DeviceRegistry.Instance.GetDevices(deviceId)?.OfType<ZenbeniaConMonDevice>().ToArray();
                if (devices == null || !devices.Any())
                {
                    TraceEvent(TraceEventType.Warning, $"ZenbeniaConMonMessagingGateway.MessageHandler_ReceivedMessage({deviceId}): no known device to forward instruction to.");
                    return;
                }
            }

            foreach (var deviceForInstruction in devices)
            {
                TraceEvent(TraceEventType.Verbose, $"ZenbeniaConMonMessagingGateway.MessageHandler_ReceivedMessage({deviceId}): forwarding instruction to {deviceForInstruction}.");
                // Only status and channel set messages reach the devices; any other command is
                // traced and then ignored.
                if (e.Header.Command == Constants.Command.GetAllPre || e.Header.Command == Constants.Command.SetMicPre)
                {
                    // Call ProcessDeviceMessage with the body of this message
                    if (e != null)
                    {
                        var message = e;

                        deviceForInstruction.ProcessDeviceMessage(message.Body);
                    }
                }

            }
        }

        protected override DeviceController BuildDeviceController(Client conMonClient)
        {
            PriroraAssert.Assert(conMonClient != null);
            return new DeviceController(conMonClient);
        }

        protected override ConMonDevice BuildConMonDevice(DeviceConstructionArguments constructionArguments, DeviceController deviceController)
        {
            PriroraAssert.Assert(deviceController != null);
            return new ZenbeniaConMonDevice(constructionArguments, deviceController);
        }
    }
}
