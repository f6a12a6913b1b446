/*
 * Device monitor for the TrackMonitorDevices regularity over the Dante devices host. It reports
 * its controlled indices through IReportsAllocatedIndices. It raises AllocatedIndicesChanged after
 * every controller connect or disconnect, once the base class has handled the event.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;

namespace TempestDante.IODevice.GenericControl
{
	internal sealed class OptionsTypePartitionOptions : DevicesMonitor, IReportsAllocatedIndices
	{
		public const AssignerRegularity managerCollection = AssignerRegularity.TrackMonitorDevices;

		public OptionsTypePartitionOptions() : base(DanteDevicesHost.Instance, AssignerRegularity.TrackMonitorDevices)
		{
			// Constructs a DeviceRangeIndicesMonitor for the same regularity and passes this
			// instance as its index reporter.
			new DeviceRangeIndicesMonitor(AssignerRegularity.TrackMonitorDevices, this);
		}

		protected override void HandleControllerConnected(DeviceDriverBase deviceDriver)
		{
			base.HandleControllerConnected(deviceDriver);
			// Raised after the base call so that subscribers reading ControlledIndices see the
			// updated set.
			OnAllocatedIndicesChanged();
		}

		protected override void HandleControllerDisconnected(DeviceDriverBase deviceDriver)
		{
			base.HandleControllerDisconnected(deviceDriver);
			OnAllocatedIndicesChanged();
		}

		/// <summary>
		/// ToArray hands callers a separate array rather than the live collection.
		/// </summary>
		int[] IReportsAllocatedIndices.AllocatedIndices => ControlledIndices.ToArray();

		public event EventHandler AllocatedIndicesChanged;

		private void OnAllocatedIndicesChanged()
		{
			AllocatedIndicesChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
