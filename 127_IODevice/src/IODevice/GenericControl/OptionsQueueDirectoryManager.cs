/*
 * Function block that publishes the classification of whichever device driver is attached to it.
 * Assigning DeviceDriver pushes a one-element classification list to the displays, or an empty
 * list when the driver is cleared. Incoming values are ignored. The nested builder creates
 * instances through IBuildsDeviceControlComponent.
 */
namespace PRIRORA.IODevice.GenericControl
{
    #region Using Directives

    using PRIRORA.AssignerLib;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.GenericControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;

    #endregion

    internal class OptionsQueueDirectoryManager : AssignerFunction, IDeviceControlComponent
    {
        #region  Fields  --------------------------------------------------------------------------

        private DeviceDriverBase userDataInitializedAndfirstAddress;

        #endregion 

        public DeviceDriverBase DeviceDriver
        {
            get
            {
                return userDataInitializedAndfirstAddress;
            }
            set
            {
                // This is a reference comparison, so re-assigning the same driver sends nothing to
                // the displays.
                if (userDataInitializedAndfirstAddress == value)
                {
                    return;
                }

                userDataInitializedAndfirstAddress = value;
                // A null driver sends an empty classification set rather than a list holding null.
                SendToDisplays(value == null ? new ClassificationsValueEventArgs() : new ClassificationsValueEventArgs(new[] { value.Classification }));
            }
        }

        protected override void Input(ValueEventArgs e)
        {
        }

        #region  Constructors  -------------------------------------------------------------------
        /// <summary>
        /// The FunctionId is named "DeviceClassification", is keyed by the given regularity and
        /// index, and starts with an empty classification value.
        /// </summary>
        public OptionsQueueDirectoryManager(AssignerRegularity captionID, int firstAddress)
            : base(new FunctionId("DeviceClassification", captionID, firstAddress, 0), DisplayAs.Sedenion, new ClassificationsValueEventArgs(),
                   InputValidity.FlexibleNumberOfComponents| InputValidity.Value, OutputValidity.Value, DisplayUnits.non_printable, LedColourType.None, true)
        {
        }

        #endregion 
        public class BitmapScopeDirectoryManager : IBuildsDeviceControlComponent
        {
            /// <summary>
            /// Explicit interface implementation, so Build is reachable only through
            /// IBuildsDeviceControlComponent.
            /// </summary>
            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity captionID, int firstAddress) => new OptionsQueueDirectoryManager(captionID, firstAddress);
        }
    }
}
