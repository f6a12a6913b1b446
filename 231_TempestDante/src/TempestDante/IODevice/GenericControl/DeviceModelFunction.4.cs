/*
 * Shows a device's model name as a text value and works the same way as the manufacturer function.
 * A MEF-exported builder makes one instance per regularity and index under the id "DeviceModel". A
 * refresh pushes the model name to the displays, but a null name leaves them showing whatever they
 * showed before.
 */
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.GenericControl
{
    sealed class DeviceModelFunction : TreeNodeCollectionConditionInfo
    {
        public DeviceModelFunction(FunctionId functionId)
            : base(functionId, DisplayAs.Text, empty)
        {
        }

        /// <summary>
        /// Shared empty text that the displays show until the first non-null model name arrives.
        /// </summary>
        private static readonly TextValueEventArgs empty = new TextValueEventArgs(string.Empty);

        protected override void RefreshDisplays()
        {
            var modelName = GetModelName();
            if (modelName != null)
                SendToDisplays(new TextValueEventArgs(modelName));
        }

        private string GetModelName()
        {
            return ReplacePartitionAndDisconnectNetwork(manager => manager.ModelName);
        }

        [System.ComponentModel.Composition.Export(typeof (IBuildsDeviceControlComponent))]
        class Builder : IBuildsDeviceControlComponent
        {
            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index)
            {
                return new DeviceModelFunction(new FunctionId("DeviceModel", regularity, index));
            }
        }
    }
}
