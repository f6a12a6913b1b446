/*
 * Publishes the classification of the currently assigned device driver to displays as a
 * one-element list, or ClassificationsValueEventArgs.None when no driver is set. The nested
 * Factory builds one instance per regularity and regular through IBuildsDeviceControlComponent.
 */
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.GenericControl
{
    internal class DeviceClassificationAssignerFunction : AssignerFunction, IDeviceControlComponent
    {
        /// <summary>
        /// The id is named DeviceClassification with index 0; the function starts out showing None.
        /// </summary>
        public DeviceClassificationAssignerFunction(AssignerRegularity regularity, int regular)
            : base(new FunctionId("DeviceClassification", regularity, regular, 0), DisplayAs.DisplayAsIODeviceClassifications, ClassificationsValueEventArgs.None, PRIRORA.NetworkTypes.InputValidity.InputInvalid, OutputValidity.OutputValid)
        {
        }

        public DeviceDriverBase DeviceDriver
        {
            get
            {
                return this.deviceDriver;
            }

            set
            {
                // Assigning the same driver again sends nothing, so displays are refreshed only on
                // an actual change.
                if (this.deviceDriver == value)
                {
                    return;
                }

                this.deviceDriver = value;
                this.SendToDisplays(this.deviceDriver == null ? ClassificationsValueEventArgs.None : new ClassificationsValueEventArgs(new[] { this.deviceDriver.Classification }));
            }
        }

        private DeviceDriverBase deviceDriver;

        /// <summary>
        /// Incoming values are ignored; data only flows out to displays.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }

        public class Factory : IBuildsDeviceControlComponent
        {
            public Factory()
            {
            }

            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int regular)
            {
                return new DeviceClassificationAssignerFunction(regularity, regular);
            }
        }
    }
}
