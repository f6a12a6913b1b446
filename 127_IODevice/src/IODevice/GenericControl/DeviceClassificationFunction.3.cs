/*
 * Shows the classification of the device driver attached to a channel, as an assigner function
 * that only shows values and is created through its nested Builder. Setting DeviceDriver sends
 * displays a one-element classification list, or an empty one when the driver is null. Input
 * ignores incoming values.
 */
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.GenericControl
{
    internal class DeviceClassificationFunction : AssignerFunction, IDeviceControlComponent
    {
        private DeviceDriverBase deviceDriver;

        public DeviceClassificationFunction(AssignerRegularity regularity, int index) : base(new FunctionId("DeviceClassification", regularity, index, 0), DisplayAs.DeviceClassification, new ClassificationsValueEventArgs(), InputValidity.AnalogueFloat, OutputValidity.Digital, DisplayUnits.None, LedColourType.Red1, true)
        {
        }

        public DeviceDriverBase DeviceDriver
        {
            get
            {
                return deviceDriver;
            }
            set
            {
                // A reference comparison skips resending when the same driver, or null again, is
                // assigned, so displays are only updated on an actual change.
                if ((object)deviceDriver == value)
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
            /// <summary>
            /// This is an explicit interface implementation, so Build can only be reached through
            /// an IBuildsDeviceControlComponent reference.
            /// </summary>
            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index)
            {
                return new DeviceClassificationFunction(regularity, index);
            }
        }
    }
}
