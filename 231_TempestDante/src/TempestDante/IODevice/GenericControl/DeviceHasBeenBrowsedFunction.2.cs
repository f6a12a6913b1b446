/*
 * Drives a limited status light that is on while the current Dante device driver reports it has
 * been browsed, and off otherwise. When the assigned driver changes, the handler moves from the
 * old driver's HasBeenBrowsedChanged event to the new one's. Each such event calls Refresh, and
 * RefreshDisplays sends the LED state read from the driver at that moment.
 */
using System;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace TempestDante.IODevice.GenericControl
{
    internal sealed class DeviceHasBeenBrowsedFunction : DeviceStatusAssignerFunction
    {
        public DeviceHasBeenBrowsedFunction(FunctionId functionId)
            : base(functionId, DisplayAs.LimitedStatusLight, LedValueEventArgs.Off)
        {
        }
        protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
        {
            base.HandleDeviceChanged(oldDeviceDriver);
            // Unhooking the old driver stops its events from refreshing this function once it has
            // been replaced.
            if (oldDeviceDriver != null)
                oldDeviceDriver.HasBeenBrowsedChanged -= OnHasBeenBrowsedChanged;
            DanteDeviceDriver danteDeviceDriver = DanteDeviceDriver;
            if (danteDeviceDriver == null)
                return;
            danteDeviceDriver.HasBeenBrowsedChanged += OnHasBeenBrowsedChanged;
        }
        private void OnHasBeenBrowsedChanged(object sender, EventArgs e)
        {
            Refresh();
        }
        protected override void RefreshDisplays()
        {
            SendToDisplays(GetLedValue());
        }
        private LedValueEventArgs GetLedValue()
        {
            DanteDeviceDriver danteDeviceDriver = DanteDeviceDriver;
            // With no driver assigned the light reads off, the same value given to the base
            // constructor as the initial one.
            if (danteDeviceDriver == null)
                return LedValueEventArgs.Off;
            return danteDeviceDriver.HasBeenBrowsed ? LedValueEventArgs.On : LedValueEventArgs.Off;
        }
        public class Builder : IBuildsDeviceControlComponent
        {
            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index)
            {
                // Each built instance is keyed by this name plus the requested regularity and
                // index.
                return new DeviceHasBeenBrowsedFunction(new FunctionId("DeviceHasBeenBrowsed", regularity, index, new int?(0)));
            }
        }
    }
}
