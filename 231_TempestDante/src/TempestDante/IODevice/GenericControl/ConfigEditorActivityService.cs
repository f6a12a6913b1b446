/*
 * Watches controllers of the NetworkTransmitter regularity through the DevicesMonitor base and is
 * exported as a server bootstrap component. It also reports the indices it controls through
 * IReportsAllocatedIndices. Each controller connect or disconnect runs the base handler first and
 * then raises AllocatedIndicesChanged, so listeners can re-read AllocatedIndices.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Composition;

namespace TempestDante.IODevice.GenericControl
{
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class ConfigEditorActivityService : DevicesMonitor, IReportsAllocatedIndices, IServerBootstrapComponent
	{
		public const AssignerRegularity parentNodeAndversionAvailable = AssignerRegularity.NetworkTransmitter;

		[ImportingConstructor]
		public ConfigEditorActivityService(DeviceControlResources resources, DevicesHost devicesHost) : base(
			resources,
			devicesHost,
			AssignerRegularity.NetworkTransmitter) { new DeviceRangeIndicesMonitor(AssignerRegularity.NetworkTransmitter, this); }

		protected override void HandleControllerConnected(DeviceDriverBase deviceDriver)
		{
			base.HandleControllerConnected(deviceDriver);
			RaiseAllocatedIndicesChanged();
		}

		protected override void HandleControllerDisconnected(DeviceDriverBase deviceDriver)
		{
			base.HandleControllerDisconnected(deviceDriver);
			RaiseAllocatedIndicesChanged();
		}

		/// <summary>
		/// Each read builds a new array from ControlledIndices, so callers get a snapshot they can
		/// keep.
		/// </summary>
		int[] IReportsAllocatedIndices.AllocatedIndices => ControlledIndices.ToArray();

		public event EventHandler? AllocatedIndicesChanged;

		private void RaiseAllocatedIndicesChanged() => AllocatedIndicesChanged?.Invoke(this, EventArgs.Empty);
	}
}
