/*
 * Drives an LED that is on only while the current Dante device driver reports it has been browsed.
 * When the assigned device changes, the event subscription moves from the old driver to the new
 * one. Each HasBeenBrowsedChanged event then triggers a refresh that recomputes the LED value.
 */
using System;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace TempestDante.IODevice.GenericControl
{
    internal sealed class HasBeenBrowsedIndicator : DeviceStatusAssignerFunction
    {
        public HasBeenBrowsedIndicator(FunctionId functionId) : base(functionId, DisplayAs.LiquidCrystalViaLedGroup, LedValueEventArgs.Off) { }

		protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
		{
		    base.HandleDeviceChanged(oldDeviceDriver);
			// Unsubscribing from the old driver stops a previous device's events from refreshing
			// this indicator.
			if (oldDeviceDriver != null)
				oldDeviceDriver.HasBeenBrowsedChanged -= HandleHasBeenBrowsedChanged;
			var dmDevice = DanteDeviceDriver;
			if (dmDevice != null)
				dmDevice.HasBeenBrowsedChanged += HandleHasBeenBrowsedChanged;
		}

		private void HandleHasBeenBrowsedChanged(object sender, EventArgs e) { Refresh(); }

		protected override void RefreshDisplays() { SendToDisplays(GetLedValue()); }

		private LedValueEventArgs GetLedValue()
		{
			var deviceDriver = DanteDeviceDriver;
			// A missing driver and an unbrowsed driver both give Off, and only a browsed driver
			// gives On.
			return deviceDriver == null ? LedValueEventArgs.Off : !deviceDriver.HasBeenBrowsed ? LedValueEventArgs.Off : LedValueEventArgs.On;
		}

        public class Factory : IBuildsDeviceControlComponent
        {
            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index) { return new HasBeenBrowsedIndicator(new FunctionId("DeviceHasBeenBrowsed", regularity, index, 0)); }
        }
    }
}
