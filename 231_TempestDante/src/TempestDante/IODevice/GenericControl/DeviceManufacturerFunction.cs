/*
 * Text function that displays the manufacturer name of the current device and starts with an empty
 * string. RefreshDisplays gets the name through the base's ChangeDriveAndReplacePage with a
 * selector on the device status. Builder creates instances with a "DeviceManufacturer" id for a
 * given regularity and index.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.GenericControl
{
    internal sealed class DeviceManufacturerFunction : SymbolInfoToolbarProvider
    {
        /// <summary>
        /// Shared by all instances as the initial display value.
        /// </summary>
        private static readonly TextValueEventArgs EmptyText = new TextValueEventArgs(string.Empty);
        public DeviceManufacturerFunction(FunctionId id)
            : base(id, DisplayAs.DeviceFormat, EmptyText)
        {
        }

        protected override void RefreshDisplays()
        {
            var output = GetManufacturerName();

            // A null name sends nothing, so the displays keep the text they last showed.
            if(output != null)
                SendToDisplays(new TextValueEventArgs(output));
        }

        private string GetManufacturerName()
        {
            return ChangeDriveAndReplacePage(status => status.ManufacturerName);
        }

        public class Builder : IBuildsDeviceControlComponent
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            public Builder()
            {
            }

            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index)
            {
                return new DeviceManufacturerFunction(
                    new FunctionId("DeviceManufacturer", regularity, index));
            }
        }
    }
}
