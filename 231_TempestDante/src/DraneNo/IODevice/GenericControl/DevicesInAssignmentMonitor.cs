using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using SolteRen.ConMon;
using DraneNo.IODevice.GenericControl;

namespace DraneNo.IODevice.GenericControl
{
	/// <summary>
	///     Derived class that monitors the devices under control and reports their allocated indices.
	///     Overrides the base class's handlers for controller connection and disconnection, and on each
	///     of them fires the AllocatedIndicesChanged event so that other components can read the indices.
	/// </summary>
	sealed class DevicesInAssignmentMonitor : DevicesMonitor, IReportsAllocatedIndices
	{
		/// <summary>
		/// Fixed regularity shared by the base monitor and the indices monitor created in the
		/// constructor.
		/// </summary>
		public const AssignerRegularity
			Regularity = (AssignerRegularity) 47;

		 
		/// <summary>
		/// The indices monitor is given this instance and the reference is not kept here.
		/// </summary>
		public DevicesInAssignmentMonitor() : base((IHostsDevices)PRIRORA.DraneNo.IODevice.DevicesHost.Instance, Regularity) { new DeviceRangeIndicesMonitor(Regularity, this); }
		protected override void HandleControllerConnected(DeviceDriverBase deviceDriver)
		{
			base.HandleControllerConnected(deviceDriver);
			 
			// Raised after the base handler so that listeners reading AllocatedIndices see the
			// updated set.
			RaiseAllocatedIndicesChanged();
		}

		protected override void HandleControllerDisconnected(DeviceDriverBase deviceDriver)
		{
			base.HandleControllerDisconnected(deviceDriver);

			 
			RaiseAllocatedIndicesChanged();
		}

		/// <summary>
		/// Returns a fresh array on each read, so callers get a snapshot that later changes do not
		/// alter.
		/// </summary>
		int[] IReportsAllocatedIndices.AllocatedIndices { get { return ControlledIndices.ToArray(); } }
		public event EventHandler AllocatedIndicesChanged;	
		/// <summary>
		/// Copying the handler to a local first keeps an unsubscribe between the null check and the
		/// call from causing a null call.
		/// </summary>
		void RaiseAllocatedIndicesChanged() { var handler = AllocatedIndicesChanged; if (null != handler) handler(this, EventArgs.Empty); }
	}
}
