namespace PRIRORA.Blacklight.GenericControl
{
    using System;

    using AssignerLib;
    using PRIRORA.IODevice;
    using SolraLor.GenericControl;
    using NetworkTypes;
    using UtilsLib;

    #region DetectedDeviceTypeAssignerFunction

    /// <summary>
    ///     Detected Device Type Assigner Function supplies
    ///     the current Blacklight Device Type that the Port Driver
    ///     has detected
    /// </summary>
    internal class DetectedDeviceTypeAssignerFunction : OutputOnlyAssignerFunction
    {
        #region private fields

        /// <summary>
        ///     associated blacklight port driver
        /// </summary>
        private readonly PrimaryBlacklightPortDriver m_BlacklightPortDriver;

        #endregion private fields

        #region construction

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="DetectedDeviceTypeAssignerFunction"/>
        ///     class.
        /// </summary>
        /// <param name="functionId">
        ///     reference to function id
        /// </param>
        /// <param name="blacklightPortDriver">
        ///     reference to Port Driver
        /// </param>
        public DetectedDeviceTypeAssignerFunction(
            FunctionId functionId,
            PrimaryBlacklightPortDriver blacklightPortDriver)
            : base(
                  functionId,
                  DisplayAs.DisplayAsEnum, null)
        {
            // Both arguments are required, since the subscription and the first output read the
            // driver.
            PriroraAssert.Assert(functionId != null, "functionId != null");
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");

            m_BlacklightPortDriver = blacklightPortDriver;

            // Subscribing first and then sending one value right away means displays show the
            // current type without waiting for a change event.
            m_BlacklightPortDriver.DetectedDeviceTypeChanged +=
                PortDriver_DetectedDeviceTypeChanged;
            SetOutputValue();
        }

        #endregion construction

        #region event handling

        /// <summary>
        ///     sets the output value when the Blacklight port changes
        ///     the detected device type
        /// </summary>
        /// <param name="sender">
        ///     reference to object sending the event
        /// </param>
        /// <param name="e">
        ///     reference to EventArgs
        /// </param>
        private void PortDriver_DetectedDeviceTypeChanged(
            object sender,
            EventArgs e)
        {
            SetOutputValue();
        }

        #endregion event handling

        #region private methods

        /// <summary>
        /// The enum is sent as its int value because the function was built with DisplayAs.Enum.
        /// This always sends and never sets validity, so None is shown as a value.
        /// </summary>
        private void SetOutputValue()
        {
            SendToDisplays(
                new IntValueEventArgs(
                    (int)m_BlacklightPortDriver.DetectedDeviceType));
        }

        #endregion private methods
    }

    #endregion DetectedDeviceTypeAssignerFunction
}
