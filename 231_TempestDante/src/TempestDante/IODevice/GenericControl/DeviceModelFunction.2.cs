/*
 * Shows the device's model name as alphanumeric text, taken from the latest manufacturer and
 * versions status and starting from an empty text value.
 */
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.GenericControl
{
    internal sealed class DeviceModelFunction : ManufacturerVersionsFunction
    {
        public DeviceModelFunction(FunctionId functionId)
            : base(functionId, DisplayAs.AlphaNumeric, DeviceModelFunction.EmptyText)
        {
        }

        private static readonly TextValueEventArgs EmptyText = new TextValueEventArgs(string.Empty);

        protected override void RefreshDisplays()
        {
            string text = GetModelName();
            // ReadStatus yields null when there is no routing device or no status yet, and in that
            // case nothing is sent to the displays.
            if (text != null)
                SendToDisplays(new TextValueEventArgs(text));
        }
        private string GetModelName()
        {
            return ReadStatus<string>(status => status.ModelName);
        }
        public class Builder : IBuildsDeviceControlComponent
        {
            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index)
            {
                return new DeviceModelFunction(new FunctionId("DeviceModel", regularity, index, new int?(0)));
            }
        }
    }
}
