/*
 * An assigner function that takes no input and publishes the current driver's classification as a
 * list of zero or one values. The DeviceDriver setter is the only place that sends. The nested
 * Builder is exported through MEF as an IBuildsDeviceControlComponent, so a loader can build one
 * per device from the regularity and number it is given.
 */
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.GenericControl
{
    // Sends the device's classification to the displays whenever the device driver changes.
    internal class DeviceClassificationGenericControl : AssignerFunction, IDeviceControlComponent
    {
        private DeviceDriverBase deviceDriver;

        public DeviceClassificationGenericControl(AssignerRegularity regularity, int number)
            : base(
                new FunctionId("DeviceClassification", regularity, number, 0), 
                DisplayAs.RedLedWhenZero, 
                new ClassificationsValueEventArgs(), 
                InputValidity.NoInput, 
                OutputValidity.ZeroOrMore, 
                DisplayUnits.System, 
                LedColourType.Empty, 
                true
            )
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
                // Assigning the driver that is already set sends nothing to the displays.
                if (deviceDriver == value)
                {
                    return;
                }
                deviceDriver = value;
                // A null driver sends an empty list; any other driver sends a one-element array
                // holding its Classification.
                SendToDisplays(
                deviceDriver == null
                    ? new ClassificationsValueEventArgs()
                    : new ClassificationsValueEventArgs(new[] { deviceDriver.Classification }));
            }
        }

        /// <summary>
        /// Incoming values are ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }

        // Builds DeviceClassificationGenericControl.
        [System.ComponentModel.Composition.Export(typeof (IBuildsDeviceControlComponent))]
        private class Builder : IBuildsDeviceControlComponent
        {
            public IDeviceControlComponent Build(AssignerRegularity regularity, int number)
            {
                return new DeviceClassificationGenericControl(regularity, number);
            }
        }
    }
}
