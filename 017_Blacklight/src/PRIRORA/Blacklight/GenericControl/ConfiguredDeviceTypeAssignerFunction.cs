namespace PRIRORA.Blacklight.GenericControl
{
    using System;

    using AssignerLib;
    using PRIRORA.IODevice;
    using SolraLor.GenericControl;
    using NetworkTypes;
    using NetworkTypes.IODevice;
    using UtilsLib;

    #region ConfiguredDeviceTypeAssignerFunction

    /// <summary>
    ///     Configured Device Type Assigner Function supplies
    ///     the current Blacklight Device Type that the Port Driver
    ///     has been configured to present, i.e. override the
    ///     detected device type
    /// </summary>
    internal class ConfiguredDeviceTypeAssignerFunction : OutputOnlyAssignerFunction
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
        ///     <see cref="ConfiguredDeviceTypeAssignerFunction"/>
        ///     class.
        /// </summary>
        /// <param name="functionId">
        ///     reference to function id
        /// </param>
        /// <param name="blacklightPortDriver">
        ///     reference to port driver
        /// </param>
        public ConfiguredDeviceTypeAssignerFunction(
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

            // Subscribe first, then publish at once, so the initial state is shown before any
            // change happens.
            m_BlacklightPortDriver.ConfiguredDeviceTypeChanged +=
                HandleConfiguredDeviceTypeChanged;
            SetOutputValidityAndValue();
        }

        #endregion construction

        #region event handling

        /// <summary>
        ///     sets the output value when the Blacklight port changes
        ///     the configured device type
        /// </summary>
        /// <param name="sender">
        ///     reference to object sending the event
        /// </param>
        /// <param name="e">
        ///     reference to EventArgs
        /// </param>
        private void HandleConfiguredDeviceTypeChanged(
            object sender,
            EventArgs e)
        {
            SetOutputValidityAndValue();
        }

        #endregion event handling

        #region private methods

        /// <summary>
        /// A null type and None both mean there is no device, and both give NoBlacklightDevice
        /// validity. In that case no value is sent, so displays keep the last value but mark it
        /// invalid.
        /// </summary>
        private void SetOutputValidityAndValue()
        {
            var blacklightDeviceType =
                m_BlacklightPortDriver.ConfiguredDeviceType;

            // The null check has to come before reading Value on the nullable.
            if (blacklightDeviceType != null
                &&
                blacklightDeviceType != BlacklightDeviceType.None)
            {
                // valid device type
                SetOutputValidity(
                    OutputValidity.OutputValid);
                SendToDisplays(
                    new IntValueEventArgs(
                        (int)blacklightDeviceType.Value));
            }
            else
            {
                // no device type
                SetOutputValidity(
                    OutputValidity.OutputInvalid);
            }
        }

        #endregion private methods
    }

    #endregion ConfiguredDeviceTypeAssignerFunction
}
