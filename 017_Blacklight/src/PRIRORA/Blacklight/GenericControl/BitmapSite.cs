using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight.GenericControl
{
    /// <summary>
    /// Publishes the detected device type of a port; unlike the configured type it is never null,
    /// so it is always sent as a value.
    /// </summary>
    internal class BitmapSite : OutputOnlyAssignerFunction
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="functionId">
        /// The Function Id that is 
        /// being assigned.
        /// Must not be null.
        /// </param>
        /// <param name="blacklightPortDriver">
        /// The Blacklight Port Driver that
        /// is providing the Blacklight Device Type.
        /// Must not be null.
        /// </param>
        public BitmapSite(FunctionId functionId, PrimaryBlacklightPortDriver blacklightPortDriver) : base(functionId, DisplayAs.Drop)
        {
            PriroraAssert.Assert(functionId != null, "functionId != null");
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");

            portDriver = blacklightPortDriver;

            portDriver.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;

            // Sends the current detected type straight away so displays start with a value.
            UpdateOutput();
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Method that is called when blacklightPortDriver.DetectedDeviceType changes.
        /// </summary>
        /// <param name="sender">
        /// Object sending the event.
        /// </param>
        /// <param name="e">
        /// Event arguments
        /// </param>
        private void OnDetectedDeviceTypeChanged(object sender, System.EventArgs e)
        {
            UpdateOutput();
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Assigns this Function according to the
        /// blacklightPortDriver.DetectedDeviceType.
        /// </summary>
        private void UpdateOutput()
        {
            // The enum is sent as its integer value.
            SendToDisplays(new IntValueEventArgs((int)portDriver.DetectedDeviceType));
        }

        #endregion

        #region Private Fields

        private readonly PrimaryBlacklightPortDriver portDriver;

        #endregion
    }
}
