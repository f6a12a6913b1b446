using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
	/// <summary>
	/// Monitors a Dante IODevice domain.
	/// </summary>
	internal sealed class DanteDevicesMonitor : PRIRORA.IODevice.GenericControl.DevicesMonitor, PRIRORA.SolraLor.IReportsAllocatedIndices
	{
		/// <summary>
		/// The assigner section in which the monitored devices are hosted.
		/// </summary>
		public const AssignerRegularity DEVICES_SECTION = AssignerRegularity.PerRemoteIODevice;

		#region Construction

		/// <summary>
		/// The monitor is hosted in the Dante devices section of the assigner.
		/// </summary>
		public DanteDevicesMonitor()
			: base(DanteDevicesHost.Instance, DEVICES_SECTION)
		{
			// The indices monitor is not stored; it is assumed to hold its own reference to this
			// monitor, which it receives for reporting.
			new PRIRORA.IODevice.GenericControl.DeviceRangeIndicesMonitor(DEVICES_SECTION, this);
		}

		#endregion

		#region Protected Overrides

		/// <summary>
		/// Handles the controlled device coming online.
		/// </summary>
		/// <param name="deviceDriver">The <see cref="PRIRORA.IODevice.DeviceDriverBase"/> controlling the device.</param>
		protected override void HandleControllerConnected(PRIRORA.IODevice.DeviceDriverBase deviceDriver)
		{
			// The base handler runs first so ControlledIndices already reflects the change when
			// listeners are told.
			base.HandleControllerConnected(deviceDriver);
			RaiseAllocatedIndicesChanged();
		}

		/// <summary>
		/// Handles the controlled device going offline.
		/// </summary>
		/// <param name="deviceDriver">The <see cref="PRIRORA.IODevice.DeviceDriverBase"/> controlling the device.</param>
		protected override void HandleControllerDisconnected(PRIRORA.IODevice.DeviceDriverBase deviceDriver)
		{
			// The base handler runs first so the disconnected index is gone before listeners read
			// AllocatedIndices.
			base.HandleControllerDisconnected(deviceDriver);
			RaiseAllocatedIndicesChanged();
		}

		#endregion

		#region IReportsAllocatedIndices Members

		/// <summary>
		/// A fresh copy each call, so callers cannot alter the controlled set.
		/// </summary>
		int[] PRIRORA.SolraLor.IReportsAllocatedIndices.AllocatedIndices => ControlledIndices.ToArray();

		/// <summary>
		/// Event raised when the value of the allocated indices changes.
		/// </summary>
		public event EventHandler AllocatedIndicesChanged;

		private void RaiseAllocatedIndicesChanged()
		{
			// Copies the delegate before invoking, so a handler removed concurrently does not
			// cause a null reference.
			AllocatedIndicesChanged?.Invoke(this, EventArgs.Empty);
		}
		#endregion
	}
}
