/*
 * Drives an LED display that is on only while a driver is attached and reports that it has been
 * browsed. When the device changes, the browsed-changed subscription moves from the old driver to
 * the new one. Each such event triggers a refresh, which recomputes the LED value and sends it to
 * the displays. The nested builder creates instances with the "DeviceHasBeenBrowsed" function id.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;

 namespace TempestDante.IODevice.GenericControl
{
    internal sealed class ActivityStackDirectoryManager : DeviceStatusAssignerFunction
    {
        /// <summary>
        /// Starts with the LED off, which is the value GetLedValue returns when no driver is
        /// attached.
        /// </summary>
        public ActivityStackDirectoryManager(FunctionId functionId)
            : base(functionId, DisplayAs.LedBrowned, PRIRORA.NetworkTypes.LedValueEventArgs.Off)
        {

        }

        protected override
            void HandleDeviceChanged(PRIRORA.TempestDante.IODevice.DanteDeviceDriver oldDeviceDriver)
        {
            // The base handler runs first, and only afterwards is the current driver read from
            // base.DanteDeviceDriver.
            base.HandleDeviceChanged(oldDeviceDriver);

            if (oldDeviceDriver != null)
            {
                // Detaching from the replaced driver stops its browsed changes from refreshing
                // this function.
                oldDeviceDriver.HasBeenBrowsedChanged -= HandleHasBeenBrowsedChanged;
            }

            PRIRORA.TempestDante.IODevice.DanteDeviceDriver driver = base.DanteDeviceDriver;

            if (driver != null)
            {
                driver.HasBeenBrowsedChanged += HandleHasBeenBrowsedChanged;
            }
        }

        private void HandleHasBeenBrowsedChanged(object sender, EventArgs args)
        {
            Refresh();
        }

        protected override
            void RefreshDisplays()
            => SendToDisplays(GetLedValue());

        private PRIRORA.NetworkTypes.LedValueEventArgs GetLedValue()
        {
            PRIRORA.TempestDante.IODevice.DanteDeviceDriver driver = DanteDeviceDriver;

            // A missing driver and an unbrowsed driver both give Off, so On needs a driver whose
            // HasBeenBrowsed is true.
            if (driver == null)
            {
                return PRIRORA.NetworkTypes.LedValueEventArgs.Off;
            }

            if (driver.HasBeenBrowsed == false)
            {
                return PRIRORA.NetworkTypes.LedValueEventArgs.Off;
            }

            return PRIRORA.NetworkTypes.LedValueEventArgs.On;
        }

        public class EmulatorConverterDirectoryManager : PRIRORA.IODevice.GenericControl.IBuildsDeviceControlComponent
        {
            public EmulatorConverterDirectoryManager()
            {

            }

             /// <summary>
             /// The last FunctionId argument is always 0 here; only regularity and index differ
             /// between built instances.
             /// </summary>
             PRIRORA.IODevice.GenericControl.IDeviceControlComponent
             PRIRORA.IODevice.GenericControl.IBuildsDeviceControlComponent.Build(
                    AssignerRegularity regularity,
                    int index)
                    => new ActivityStackDirectoryManager(
                        new FunctionId(
                            "DeviceHasBeenBrowsed",
                            regularity,
                            index,
                            0
                            )
                        );
        }
    }
}
