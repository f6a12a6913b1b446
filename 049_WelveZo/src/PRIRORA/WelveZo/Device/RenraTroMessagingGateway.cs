using System;
using System.Diagnostics;
using System.Linq;

using SolteRen;
using SolteRen.ConMon;

using PRIRORA.UtilsLib;

using Browsing = PRIRORA.DanteDotNet.Browsing;
using ConMon = PRIRORA.DanteDotNet.ConMon;
using Implementation = PRIRORA.WelveZo.Implementation;
using Messaging = PRIRORA.WelveZo.Implementation.Messaging;

namespace PRIRORA.WelveZo.Device
{
    /// <summary>
    /// Gateway between the ConMon device registry and the monitoring message handler: it builds
    /// Prirora devices, forwards TX monitoring instructions to them and re-raises their validation
    /// changes.
    /// </summary>
    public sealed class RenraTroMessagingGateway : ConMon.ConMonMessagingGateway<DevicesController>
    {
        #region Life-cycle
        public RenraTroMessagingGateway()
        {
            // The subscription is never removed, so the singleton handler keeps every gateway
            // alive and delivers instructions to each one.
            Messaging.MessageHandler.Instance.ReceivedInstruction += HandleReceivedInstruction;
        }
        #endregion

        #region Device retrieval
        /// <summary>
        /// Obtains the RenraTroDevice corresponding to the specified browsing device, or null if none exists.
        /// </summary>
        /// <param name="browsingDevice">Browsing.Device, as identified by Dante Browse-Lib.</param>
        public RenraTroDevice GetDevice(SolteRen.Browsing.Device browsingDevice)
        {
            // The browsing device may not yield an id; a null id means no registered device can
            // match, so null is returned.
            var deviceId = Browsing.DeviceExtensions.SafelyGetDeviceId(browsingDevice);

            if (deviceId == null) return null;

            // Several ConMon devices can share one id; only the first Prirora device is returned,
            // and null if the registry has none.
            return ConMon.DeviceRegistry.Instance.GetDevices(deviceId)?.OfType<RenraTroDevice>().FirstOrDefault();
        }
        #endregion
        #region Caching of device component states (TX only)
        /// <summary>
        /// Linear scan over all registered devices, comparing by reference; returns null once the
        /// device has left the registry.
        /// </summary>
        private RenraTroDevice FindDeviceByState(DeploymentStateMachine state)
        {
            PriroraAssert.Assert(state != null);

            // Reference equality is intended: the state object is the sender of IsValidChanged,
            // not a value to compare.
            return ConMon.DeviceRegistry.Instance.
                AllDevices.
                OfType<RenraTroDevice>().
                FirstOrDefault(device => (object)device.State == state);
        }
        #endregion

        #region BaseClass overrides
        protected override DevicesController BuildDeviceController(ConMon.Client conMonClient)
        {
            PriroraAssert.Assert(conMonClient != null);

            return new DevicesController(conMonClient);
        }

        protected override ConMon.ConMonDevice BuildConMonDevice(ConMon.DeviceConstructionArguments constructionArguments, DevicesController deviceController)
        {
            PriroraAssert.Assert(deviceController != null);

            // The "as" cast yields null when the arguments are not Prirora construction
            // arguments; the device receives that null unchanged.
            return new RenraTroDevice(constructionArguments as PriroraDeviceConstructionArguments, deviceController);
        }
        /// <summary>
        /// Each built device's IsValidChanged is hooked here and unhooked in HandleDeviceDestroyed,
        /// so the two must stay paired; the device is listed in this part's DeviceRegistry meanwhile.
        /// </summary>
        protected override void HandleDeviceBuilt(ConMon.ConMonDevice conMonDevice)
        {
            PriroraAssert.Assert(conMonDevice is RenraTroDevice);

            ((RenraTroDevice)conMonDevice).State.IsValidChanged += HandleDeviceStateIsValidChanged;
            DeviceRegistry.Instance.Register((RenraTroDevice)conMonDevice);
        }

        private void HandleDeviceStateIsValidChanged(object sender, System.EventArgs e)
        {
            // The sender is always the device state that raised IsValidChanged; if the device was
            // already removed, no event is raised.
            var device = FindDeviceByState((DeploymentStateMachine)sender);
            if(device != null) OnDeviceValidationStateChanged(new RenraTroDeviceEventArgs(device));
        }

        protected override void HandleDeviceDestroyed(ConMon.ConMonDevice conMonDevice)
        {
            PriroraAssert.Assert(conMonDevice is RenraTroDevice);

            ((RenraTroDevice)conMonDevice).State.IsValidChanged -= HandleDeviceStateIsValidChanged;
            DeviceRegistry.Instance.Unregister((RenraTroDevice)conMonDevice);
        }

        #endregion

        #region Forwarding of monitoring instructions to the right device
        private void HandleReceivedInstruction(object sender, Implementation.InstructionEventArgs e)
        {
            // Only transmit-direction instructions are forwarded; all others are dropped silently.
            if (e.Direction != ChannelDirection.TX) return;

            ForwardInstruction(e);
        }

        /// <summary>
        /// Forwards the specified monitoring instruction to each device emulator interested.
        /// </summary>
        private void ForwardInstruction(Implementation.InstructionEventArgs instructionArgs)
        {
            PriroraAssert.Assert(instructionArgs != null);

            // Channel types not listed fall through without forwarding, just as metering channels
            // do.
            switch (instructionArgs.ChannelType)
            {
                case ChannelType.Metering:
                    return; // Ignored.

                case ChannelType.Control:
                case ChannelType.VendorBroadcast:
                case ChannelType.Monitoring:
                    ForwardMonitoringInstruction(instructionArgs.Instruction);
                    break;
            }
        }
        private void ForwardMonitoringInstruction(Implementation.Instruction instruction)
        {
            PriroraAssert.Assert(instruction != null);

            var deviceId = instruction.DeviceId;
            RenraTroDevice[] devices;
            // The device list is copied to an array under the lock so that forwarding runs outside
            // it and cannot deadlock with device callbacks.
            lock (m_lock)
            {
                devices = ConMon.DeviceRegistry.Instance.GetDevices(deviceId)?.OfType<RenraTroDevice>().ToArray();
                if (devices == null || !devices.Any())
                {
                    TraceEvent(TraceEventType.Warning, $"{nameof(RenraTroMessagingGateway)}.{nameof(ForwardMonitoringInstruction)}({deviceId}): no known device to forward instruction to.");
                    return; // No known device to forward instruction to.
                }
            }
            // An instruction whose device id is shared goes to every matching device.
            foreach (var device in devices)
            {
                TraceEvent(TraceEventType.Verbose, $"{nameof(RenraTroMessagingGateway)}.{nameof(ForwardMonitoringInstruction)}({deviceId}): forwarding instruction to {device}.");
                device.AcceptMonitorInstruction(instruction);
            }
        }

        #endregion

        #region IConMonMessagingGateway<...>
        /// <summary>
        /// Indicates that a device's validation state has changed.
        /// </summary>
        public event EventHandler<RenraTroDeviceEventArgs> DeviceValidationStateChanged;
        #endregion

        #region Event emitters
        private void OnDeviceValidationStateChanged(RenraTroDeviceEventArgs e) => DeviceValidationStateChanged?.Invoke(this, e);
        #endregion
    }
}
