/*
 * Shows the device's manufacturer name as alphanumeric text, read from the latest manufacturer and
 * versions status held by the base class. It starts from an empty text value.
 */
using SolteRen.ConMon;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.GenericControl
{
    internal sealed class DeviceManufacturerFunction : ManufacturerVersionsFunction
    {
        public DeviceManufacturerFunction(FunctionId functionId)
            : base(functionId, DisplayAs.AlphaNumeric, DeviceManufacturerFunction.EmptyText)
        {
        }

        private static readonly TextValueEventArgs EmptyText = new TextValueEventArgs(string.Empty);

        protected override void RefreshDisplays()
        {
            string text = GetManufacturerName();
            // A null name means there is no routing device or no status yet; nothing is sent then,
            // so the displays are not given a new value.
            if (text != null)
                SendToDisplays(new TextValueEventArgs(text));
        }
        private string GetManufacturerName()
        {
            // ReadStatus only calls this selector when a status exists, so the lambda never sees
            // null.
            return ReadStatus<string>((DeviceManufacturerVersionsStatus status) => status.ManufacturerName);
        }
        public class Builder : IBuildsDeviceControlComponent
        {
            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index)
            {
                return new DeviceManufacturerFunction(new FunctionId("DeviceManufacturer", regularity, index, new int?(0)));
            }
        }
    }
}
