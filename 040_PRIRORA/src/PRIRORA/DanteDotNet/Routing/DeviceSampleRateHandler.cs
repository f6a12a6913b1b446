using System.Diagnostics;
using System.Linq;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Routing
{
    /// <summary>
    /// The device's sample rate: its current, pending and supported rates as it last reported them,
    /// queried and changed through control messages.
    /// </summary>
    public sealed class DeviceSampleRateHandler : TimeoutRetryDeviceStatusHandler
    {
        /// <summary>
        /// The Fenrovo vendor message type of the sample rate status, its query and its control.
        /// </summary>
        private const ushort SampleRateMessageType = 128;

        private readonly RoutingDevice device;

        private DeviceSampleRateStatus currentStatus;

        internal DeviceSampleRateHandler(RoutingDevice device, TraceSource traceSource) : base(traceSource) => this.device = device;

        public DeviceSampleRateStatus LatestStatus
        {
            get => currentStatus;
            private set
            {
                // An equal status that arrives as a new object does not raise StatusChanged again.
                if (value == currentStatus) { return; }

                currentStatus = value;
                OnStatusChanged();
            }
        }

        /// <summary>
        /// Returns StateUnestablished until a status has been received; a message is sent only for
        /// a rate other than the current one that the device supports and may change remotely.
        /// </summary>
        public SampleRateChangeRequestResult RequestSetSampleRate(uint sampleRate)
        {
            var latestStatus = LatestStatus;
            if (latestStatus == null) { return SampleRateChangeRequestResult.StateUnestablished; }
            if (latestStatus.CurrentRate == sampleRate) { return SampleRateChangeRequestResult.NoChange; }
            if (latestStatus.Mode == DeviceSampleRateMode.Fixed) { return SampleRateChangeRequestResult.RateIsFixed; }
            if (!latestStatus.AvailableRates.Contains(sampleRate)) { return SampleRateChangeRequestResult.RateUnsupported; }

            TraceSource.TraceEvent(TraceEventType.Information, 0, $@"Sending request to set sample rate of {device} to {sampleRate}.");
            // Ok only means the message went out; LatestStatus changes only when the device
            // reports back.
            return device.SendControlMessage(BuildMessage(device.Names.Name, "sample rate control",
                       (byte)(sampleRate >> 24), (byte)(sampleRate >> 16), (byte)(sampleRate >> 8), (byte)sampleRate), nameof(RequestSetSampleRate))
                ? SampleRateChangeRequestResult.Ok
                : SampleRateChangeRequestResult.CommsFailed;
        }

        /// <summary>
        /// OnStatusUpdateReceived runs on every reply, whether or not the status changed.
        /// </summary>
        internal void UpdateStatus(DeviceSampleRateStatus status)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, @"DeviceSampleRateHandler.UpdateStatus {0} {1}.", device.DebugName, status);
            LatestStatus = status;
            OnStatusUpdateReceived();
        }

        protected override void ResetStatus() => LatestStatus = null;

        protected override void RequestStatusUpdate() =>
            device.SendControlMessage(BuildMessage(device.Names.Name, "sample rate query"), nameof(RequestStatusUpdate));

        /// <summary>
        /// A Fenrovo vendor message for the device: the message type (two bytes, most significant
        /// first) followed by the arguments, as the other status queries and controls.
        /// </summary>
        private static TxMessage BuildMessage(string deviceName, string description, params byte[] arguments)
        {
            var body = new byte[2 + arguments.Length];
            body[0] = (byte)(SampleRateMessageType >> 8);
            body[1] = (byte)SampleRateMessageType;
            arguments.CopyTo(body, 2);
            return new TxMessage(deviceName, VendorId.Fenrovo, new MessagePayload(body), description);
        }
    }
}
