/*
 * An assigner function that shows the classification of the device driver currently assigned to
 * it. Setting DeviceDriver sends displays a one-item classification list, or an empty list when
 * the driver is cleared to null. Incoming input is ignored. The nested Builder creates instances
 * from a regularity and an index through the component-builder interface.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using AssignerFunction = PRIRORA.AssignerLib.AssignerFunction;

namespace PRIRORA.IODevice.GenericControl
{

    internal class DeviceClassificationFunction : AssignerFunction, IDeviceControlComponent
    {

        public DeviceClassificationFunction(AssignerRegularity regularity, int index)
            : base(new FunctionId("DeviceClassification", regularity, index, 0), DisplayAs.Snapshot, new ClassificationsValueEventArgs(), InputValidity.Any, OutputValidity.Any, DisplayUnits.Any, LedColourType.None, true)
        {

        }

        private DeviceDriverBase deviceDriver;

        public DeviceDriverBase DeviceDriver
        {
            get => deviceDriver;
            set
            {
                // Assigning the same driver again returns early, so displays are not sent a
                // duplicate value.
                if (deviceDriver == value)
                {
                    return;
                }

                deviceDriver = value;
                SendToDisplays(deviceDriver == null ? new ClassificationsValueEventArgs() : new ClassificationsValueEventArgs(new[] { deviceDriver.Classification }));
            }
        }

        protected override void Input(ValueEventArgs e)
        {

        }

        public class Builder : IBuildsDeviceControlComponent
        {

            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index) => new DeviceClassificationFunction(regularity, index);

        }

    }

}
