/*
 * Shows a device driver's classification on displays as an assigner function. When the assigned
 * driver changes, it sends a one-element classification list, or an empty list when the driver is
 * cleared. A nested builder creates instances for a given regularity and index.
 */
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.GenericControl
{
    class DeviceClassificationFunction : AssignerFunction, IDeviceControlComponent
    {
        DeviceDriverBase deviceDriver;

        public DeviceClassificationFunction(AssignerRegularity regularity, int index) : base(new FunctionId("DeviceClassification", regularity, index), DisplayAs.LANG_FUNCTION_DEVICE_FILTER, new ClassificationsValueEventArgs())
        {
        }

        public DeviceDriverBase DeviceDriver
        {
            get => deviceDriver;
            set
            {
                // Assigning an equal driver sends nothing, so displays are only updated on a real
                // change.
                if (deviceDriver == value)
                    return;

                deviceDriver = value;
                SendToDisplays(value == null
                    ? new ClassificationsValueEventArgs()
                    : new ClassificationsValueEventArgs(new[] { value.Classification }));
            }
        }

        public class Builder : IBuildsDeviceControlComponent
        {
            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index) =>
                new DeviceClassificationFunction(regularity, index);
        }

        protected override void Input(ValueEventArgs e){}
    }
}
