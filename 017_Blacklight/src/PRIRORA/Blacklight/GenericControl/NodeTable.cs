using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight.GenericControl
{
    /// <summary>
    /// Publishes the configured device type of a port, or NotAvailable while none is configured.
    /// </summary>
    internal class NodeTable : OutputOnlyAssignerFunction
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
        public NodeTable(FunctionId functionId, PrimaryBlacklightPortDriver blacklightPortDriver) : base(functionId, DisplayAs.Drop)
        {
            PriroraAssert.Assert(functionId != null, "functionId != null");
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");

            portDriver = blacklightPortDriver;

            // Subscribes before the first update, so a change raised after construction is not
            // missed.
            portDriver.ConfiguredDeviceTypeChanged += OnConfiguredDeviceTypeChanged;

            // Sets the first output at once so displays have a value before any change event
            // fires.
            UpdateOutput();
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Method that is called when blacklightPortDriver.ConfiguredDeviceType changes.
        /// </summary>
        /// <param name="sender">
        /// Object sending the event.
        /// </param>
        /// <param name="e">
        /// Event arguments
        /// </param>
        private void OnConfiguredDeviceTypeChanged(object sender, System.EventArgs e)
        {
            UpdateOutput();
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Assigns this Function according to the
        /// blacklightPortDriver.ConfiguredDeviceType.
        /// </summary>
        private void UpdateOutput()
        {
            BlacklightDeviceType? deviceIfPresent = portDriver.ConfiguredDeviceType;

            // A null configured type means no device is configured; the output is marked
            // NotAvailable and no value is sent.
            if (deviceIfPresent != null)
            {
                // Validity is set before the value is sent, so displays see it as valid when it
                // arrives.
                SetOutputValidity(OutputValidity.Valid);
                SendToDisplays(new IntValueEventArgs((int)deviceIfPresent));
            }
            else
            {
                SetOutputValidity(OutputValidity.NotAvailable);
            }
        }

        #endregion

        #region Private Fields

        private readonly PrimaryBlacklightPortDriver portDriver;

        #endregion
    }
}
