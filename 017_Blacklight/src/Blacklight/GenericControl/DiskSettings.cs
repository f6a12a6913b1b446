using System;
using SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Blacklight;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// An assigner function receiving the configured device type of a Blacklight link.
    /// </summary>
    internal class DiskSettings : FunctionDictionaryRegistryTree
    {
        #region Fields

        private readonly BlacklightPortDriver parentLine;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DiskSettings"/> class.
        /// </summary>
        /// <param name="functionId">The function identifier.</param>
        /// <param name="driver">The driver to which the object is to be bound.</param>
        public DiskSettings(FunctionId functionId, BlacklightPortDriver driver) : base(functionId, DisplayAs.Text, null)
        {
            parentLine = driver;

            // Subscribing before the first UpdateValue keeps a change raised after construction
            // from being missed; the subscription keeps this function alive as long as the driver.
            parentLine.ConfiguredDeviceTypeChanged += OnConfiguredDeviceTypeChanged;

            UpdateValue();
        }

        #endregion

        #region Event deLegates

        /// <summary>
        /// Handles the event when the configured device type changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnConfiguredDeviceTypeChanged(object sender, EventArgs e)
        {
            UpdateValue();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the value to that of the parent line's configured device type.
        /// </summary>
        private void UpdateValue()
        {
            BlacklightDeviceType? deviceType = parentLine.ConfiguredDeviceType;

            // A null configured type means nothing is configured yet, so the output is marked
            // temporarily unavailable rather than sending a value.
            if (deviceType != null)
            {
                SetOutputValidity(OutputValidity.IsAvailable, true);
                // The device type is sent as its enum's integer value, so display mappings depend
                // on the enum's numeric order.
                SendToDisplays(new IntValueEventArgs((int)deviceType));
            }
            else
            {
                // The last value sent stays as it was; only the validity changes.
                SetOutputValidity(OutputValidity.IsTemporarilyUnavailable, true);
            }
        }

        #endregion
    }
}
