/*
 * Tracks devices of the D155D156D157Port regularity on the shared devices host and reports the
 * indices it controls. A range-indices monitor is handed this object at construction. It is
 * notified through AllocatedIndicesChanged after each controller connect or disconnect.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;

namespace TempestDante.IODevice.GenericControl
{
	internal sealed class D155D156D157PortMonitor : DevicesMonitor, IReportsAllocatedIndices
	{
		public D155D156D157PortMonitor() : base(DevicesHost.Instance, D155D156D157Port)
        { new DeviceRangeIndicesMonitor(D155D156D157Port, this); }

		protected override void HandleControllerConnected(DeviceDriverBase deviceDriver)
		{
			// The base handling runs before the event, so listeners see the state after the
			// connection has been processed.
			base.HandleControllerConnected(deviceDriver);
			RaiseAllocatedIndicesChanged();
		}

		protected override void HandleControllerDisconnected(DeviceDriverBase deviceDriver)
		{
			base.HandleControllerDisconnected(deviceDriver);
			RaiseAllocatedIndicesChanged();
		}

		/// <summary>
		/// ToArray builds a new array on every read, so callers get a snapshot they can keep.
		/// </summary>
		int[] IReportsAllocatedIndices.AllocatedIndices => ControlledIndices.ToArray();
		public const AssignerRegularity D155D156D157Port = AssignerRegularity.D155D156D157Port;


		public event EventHandler AllocatedIndicesChanged;

		private void RaiseAllocatedIndicesChanged() { AllocatedIndicesChanged?.Invoke(this, EventArgs.Empty); }
	}
}
