/*
 * An Assigner function that shows the classification of the device driver it is given and ignores
 * any input. Its nested Builder is exported through MEF as an IBuildsDeviceControlComponent, so a
 * coordinator can create one per regularity and number. Setting DeviceDriver then sends the
 * driver's single classification to displays, or an empty value when the driver is cleared.
 */
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.GenericControl
{
    internal class ClassificationFunction : AssignerFunction, IDeviceControlComponent
    {
        private DeviceDriverBase deviceDriver;

        /// <summary>
        /// The function ID is named DeviceClassification, with the given regularity and number and
        /// a trailing 0; the function starts with an empty classification value.
        /// </summary>
        public ClassificationFunction(AssignerRegularity regularity, int number) : base(new FunctionId("DeviceClassification", regularity, number, 0), DisplayAs.Classification, new ClassificationsValueEventArgs(), InputValidity.Ignored, OutputValidity.Used, DisplayUnits.Unitless, LedColourType.TriState, true)
        {
        }

        #region Inner Types

        [Export(typeof(IBuildsDeviceControlComponent))]
        private class Builder : IBuildsDeviceControlComponent
        {
            public IDeviceControlComponent Build(AssignerRegularity regularity, int number)
            {
                return new ClassificationFunction(regularity, number);
            }
        }

        #endregion

        #region IDeviceControlComponent Members

        public DeviceDriverBase DeviceDriver
        {
            get { return deviceDriver; }
            set
            {
                // Reassigning the same driver sends nothing to displays.
                if (deviceDriver == value) return;
                deviceDriver = value;
                SendToDisplays(deviceDriver == null ? new ClassificationsValueEventArgs() : new ClassificationsValueEventArgs(new[] {deviceDriver.Classification}));
            }
        }

        /// <summary>
        ///     Unused in this function.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }

        #endregion
    }

   
}
