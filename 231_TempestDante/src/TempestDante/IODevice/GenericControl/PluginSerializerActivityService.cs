/*
 * Drives an LED that is on only when a Dante driver is present and has been browsed, and off
 * otherwise, including at start. An exported Builder creates one per regularity and index under
 * the name "DeviceHasBeenBrowsed".
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib.Extensions;

namespace TempestDante.IODevice.GenericControl
{
	internal sealed class PluginSerializerActivityService : DeviceStatusAssignerFunction
	{
		public PluginSerializerActivityService(FunctionId functionId) : base(
			functionId,
			DisplayAs.NormalLed,
			LedValueEventArgs.Off) { }

		protected override void HandleDeviceChanged(DanteDeviceDriver? oldDeviceDriver)
		{
			base.HandleDeviceChanged(oldDeviceDriver);

			// Unsubscribing from the previous driver stops it from triggering refreshes of this
			// function and from keeping this instance reachable.
			if (oldDeviceDriver is not null)
				oldDeviceDriver.HasBeenBrowsedChanged -= HandleHasBeenBrowsedChanged;

			// Subscribing to the new driver means a later browse-state change calls Refresh
			// without waiting for another device change.
			if (DanteDeviceDriver is not null)
				DanteDeviceDriver.HasBeenBrowsedChanged += HandleHasBeenBrowsedChanged;
		}

		private void HandleHasBeenBrowsedChanged(object? sender, EventArgs e)
		{
			Refresh();
		}

		protected override void RefreshDisplays()
		{
			SendToDisplays(GetLedValue());
		}

		private LedValueEventArgs GetLedValue()
		{
			// A missing driver and an unbrowsed driver both fall back to Off.
			if (DanteDeviceDriver is null)
				return LedValueEventArgs.Off;

			if (!DanteDeviceDriver.HasBeenBrowsed)
				return LedValueEventArgs.Off;

			return LedValueEventArgs.On;
		}

		[Export(typeof(IBuildsDeviceControlComponent))]
		private class Builder : IBuildsDeviceControlComponent
		{
			IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index) =>
				new PluginSerializerActivityService(new FunctionId(
					"DeviceHasBeenBrowsed",
					regularity,
					index));
		}
	}
}
