/*
 * Holds a device's latest manufacturer-versions status and requests it with a query built from the
 * device name. FormatStream stores each arriving status, raising StatusChanged only when the new
 * status differs both by reference and by Equals, then reports receipt to the base handler.
 * ResetStatus sets the status to null, which counts as a change when a status was held.
 */
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Network;

namespace PRIRORA.DanteDotNet.Routing
{
    public sealed class DeviceManufacturerVersionsHandler : TimeoutRetryDeviceStatusHandler
    {
        private readonly RoutingDevice device;
        internal DeviceManufacturerVersionsHandler(RoutingDevice device, TraceSource traceSource) : base(traceSource) => this.device = device;

        private DeviceManufacturerVersionsStatus currentStatus;
        public DeviceManufacturerVersionsStatus LatestStatus
        {
            get => currentStatus;
			private set
            {
                if (value == currentStatus) { return; }
				if (value != null && value.Equals(currentStatus)) { return; }

				currentStatus = value;
                OnStatusChanged();
			}
		}

        protected override void ResetStatus() => LatestStatus = null;
        protected override void RequestStatusUpdate() => 
            device.SendControlMessage(ManufacturerVersionsQueryMessageFactory.BuildMessage(device.Names.Name), nameof(RequestStatusUpdate));

        internal void FormatStream(DeviceManufacturerVersionsStatus status)
        {
            LatestStatus = status;
            OnStatusUpdateReceived();
        }
    }
}
