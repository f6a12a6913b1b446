using System;
using SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.Blacklight;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// An assigner function receiving the detected device type of a Blacklight link.
    /// </summary>
    internal class ConditionAttribute : FunctionDictionaryRegistryTree
    {
        #region Fields

        private readonly BlacklightPortDriver parentLine;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionAttribute"/> class.
        /// </summary>
        /// <param name="functionId">The function identifier.</param>
        /// <param name="driver">The driver to which the object is to be bound.</param>
        public ConditionAttribute(FunctionId functionId, BlacklightPortDriver driver) : base(functionId, DisplayAs.Text, null)
        {
            parentLine = driver;

            // Subscribe first, then send the current value, so the display starts in step with the
            // driver.
            parentLine.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;

            UpdateValue();
        }

        #endregion

        #region Event deLegates

        /// <summary>
        /// Handles the event when the detected device type of the parent Blacklight link changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnDetectedDeviceTypeChanged(object sender, EventArgs e)
        {
            UpdateValue();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the value to that of the parent link's detected device type.
        /// </summary>
        private void UpdateValue()
        {
            // Unlike the configured type, the detected type is not nullable here, so a value is
            // always sent and validity is never changed.
            SendToDisplays(new IntValueEventArgs((int)parentLine.DetectedDeviceType));
        }

        #endregion
    }
}
