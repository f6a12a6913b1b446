/*
 * Shows a device's manufacturer name as a text value for a generic control function. A builder
 * exported through MEF creates one instance per regularity and index under the id
 * "DeviceManufacturer". On refresh the name is read through the base class helper and sent to the
 * displays only when it is not null, so a null leaves the displays unchanged.
 */
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.GenericControl
{
    sealed class DeviceManufacturerFunction : TreeNodeCollectionConditionInfo
    {
        public DeviceManufacturerFunction(FunctionId functionId)
            : base(functionId, DisplayAs.Text, Blank)
        {
        }

        /// <summary>
        /// Empty starting text given to the base constructor; it is shown before any refresh and is
        /// shared by every instance.
        /// </summary>
        private static readonly TextValueEventArgs Blank = new TextValueEventArgs(string.Empty);

        protected override void RefreshDisplays()
        {
            var manufacturerName = GetManufacturerName();
            if (manufacturerName != null)
                SendToDisplays(new TextValueEventArgs(manufacturerName));
        }

        private string GetManufacturerName()
        {
            return ReplacePartitionAndDisconnectNetwork(manager => manager.ManufacturerName);
        }

        [System.ComponentModel.Composition.Export(typeof (IBuildsDeviceControlComponent))]
        class Builder : IBuildsDeviceControlComponent
        {
            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index)
            {
                return new DeviceManufacturerFunction(new FunctionId("DeviceManufacturer", regularity, index));
            }
        }
    }
}
