/*
 * Publishes the classification of its assigned device driver to displays and starts out with an
 * empty classification list. Network input is ignored. The nested builder creates one instance for
 * a given regularity and index.
 */
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.StatusBarLib;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Function block publishing the classification of a device instance.
    /// </summary>
    internal class DeviceClassificationFunction : AssignerFunction, IDeviceControlComponent
    {
        private DeviceDriverBase deviceDriver;

        /// <summary>
        /// The function id combines the fixed name with the regularity and index.
        /// </summary>
        public DeviceClassificationFunction(AssignerRegularity regularity, int index) : 
            base(new FunctionId("DeviceClassification", regularity, index), DisplayAs.Unbounded, new ClassificationsValueEventArgs()) { }

        public DeviceDriverBase DeviceDriver
        {
            get { return deviceDriver; }
            set
            {
                // Assigning the same driver again sends nothing to the displays.
                if (deviceDriver == value) return;
                deviceDriver = value;
                // A null driver sends an empty list. Any other driver sends a one-element list
                // holding its Classification.
                SendToDisplays(deviceDriver == null ? new ClassificationsValueEventArgs() : new ClassificationsValueEventArgs(new[] { deviceDriver.Classification }));
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            // Do nothing, this function block is strictly for communication
        }

        public class Builder : IBuildsDeviceControlComponent
        {
            /// <summary>
            /// Each call returns a new instance.
            /// </summary>
            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index)
            {
                return new DeviceClassificationFunction(regularity, index);
            }
        }
    }
}
