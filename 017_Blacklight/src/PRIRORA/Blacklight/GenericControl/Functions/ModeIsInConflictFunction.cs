namespace PRIRORA.Blacklight.GenericControl.Functions
{
    using System;
    using JetBrains.Annotations;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.UtilsLib;

    #region Documentation
    /// <user_guide level="beginner">
    /// <topic_name>
    /// Mode Is In Conflict
    /// </topic_name>
    /// <synopsis>
    /// Boolean function that is true when the Configured and Requested BlacklightPortMode differ to such an extent that a restart is required.
    /// </synopsis>
    /// <indexterm>
    /// Mode Is In Conflict
    /// </indexterm>
    /// <body>
    /// <para>
    /// This function asserts true when the Blacklight Port Mode Entry control is set to Force Blacklight or Force XLight and the configured and requested Blacklight Port Modes disagree. In such 
    /// situations, the change of Blacklight mode requires a restart of the system.
    /// </para>
    /// </body>
    /// </user_guide>
    #endregion // Documentation
    public class ModeIsInConflictFunction : BoolGenericFunction
    {
        /// <summary>
        /// Starts false, meaning no conflict, until the driver finishes initialising and the
        /// handlers are attached.
        /// </summary>
        private static readonly BoolValueEventArgs s_defaultValue = BoolValueEventArgs.False;

        private static readonly string[] s_legends = { "MdCf", "Mode Conflict", "Mode Is In Conflict" };

        [NotNull]
        private readonly PrimaryBlacklightPortDriver m_blacklightPortDriver;

        /// <summary>
        /// Last configured mode that used the Blacklight connector; None means none has been seen
        /// yet.
        /// </summary>
        private BlacklightPortMode m_previousBlacklightPortMode;

        /// <summary>
        /// Last configured mode that used the XLight connector; None means none has been seen yet.
        /// </summary>
        private BlacklightPortMode m_previousXLightPortMode;

        /// <summary>Initializes a new instance of the <see cref="ModeIsInConflictFunction" /> class.</summary>
        /// <param name="functionId">The function identifier.</param>
        /// <param name="blacklightPortDriver">The primary blacklight port driver.</param>
        public ModeIsInConflictFunction([NotNull] FunctionId functionId, [NotNull] PrimaryBlacklightPortDriver blacklightPortDriver)
            : base(s_defaultValue, false)
        {
            // Not saved with the show, because the value is always worked out again from the
            // driver's state.
            this.SetFunctions(new SwitchGenericAssignerFunction(functionId, s_legends, this), new NoGenericStorage(this), new NoGenericGrouping(this));
            this.m_blacklightPortDriver = blacklightPortDriver;
            // Handlers go on the driver's functions only after InitControlComplete, since those
            // functions may not exist or hold values before then.
            blacklightPortDriver.InitControlComplete += this.ModeIsInConflictFunctionInitControlComplete;
        }

        /// <summary>Gets or sets the previous blacklight port mode.</summary>
        public BlacklightPortMode PreviousBlacklightPortMode
        {
            get => this.m_previousBlacklightPortMode;

            set => this.m_previousBlacklightPortMode = value;
        }

        /// <summary>Gets or sets the previous x light port mode.</summary>
        public BlacklightPortMode PreviousXLightPortMode
        {
            get => this.m_previousXLightPortMode;

            set => this.m_previousXLightPortMode = value;
        }

        /// <summary>Updates the rendering of the function to reflect the current parameter values.</summary>
        protected override void UpdateHardware()
        {
        }

        /// <summary>Initialization complete handler.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void ModeIsInConflictFunctionInitControlComplete(object sender, EventArgs e)
        {
            // These handlers set Requested and Configured themselves, so a handler can run again
            // from inside its own change.
            this.m_blacklightPortDriver.RequestedBlacklightPortMode.BlacklightPortModeChanged += this.RequestedBlacklightPortModeChanged;
            this.m_blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += this.ConfiguredBlacklightPortModeChanged;
            this.m_blacklightPortDriver.PhysicalPortMode.PhysicalPortModeChanged += this.PhysicalPortModeChanged;
            this.m_blacklightPortDriver.DetectedDeviceTypeChanged += this.DetectedDeviceTypeChanged;
        }

        /// <summary>Invoked when the physical port mode changes.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void PhysicalPortModeChanged(object sender, EventArgs e)
        {
            var physicalPortModeEventArgs = e as PhysicalPortModeEventArgs;
            PriroraAssert.Assert(physicalPortModeEventArgs != null);

            // When the connector changes, the last mode used on that connector is requested again,
            // so switching back restores the user's choice.
            if (physicalPortModeEventArgs.EnumValue == PhysicalPortMode.Blacklight)
            {
                if (this.PreviousBlacklightPortMode != BlacklightPortMode.None)
                {
                    // A mode stored for the Blacklight connector is never LegacyXLight.
                    PriroraAssert.Assert(this.PreviousBlacklightPortMode != BlacklightPortMode.XLightBridge);

                    this.m_blacklightPortDriver.RequestedBlacklightPortMode.BlacklightPortMode = this.PreviousBlacklightPortMode;
                }
                else
                    this.m_blacklightPortDriver.RequestedBlacklightPortMode.BlacklightPortMode = BlacklightPortMode.Concentrator;

                return;
            }

            if (physicalPortModeEventArgs.EnumValue == PhysicalPortMode.XLight)
            {
                if (this.PreviousXLightPortMode != BlacklightPortMode.None)
                {
                    PriroraAssert.Assert(
                        !(this.PreviousXLightPortMode == BlacklightPortMode.Concentrator || this.PreviousXLightPortMode == BlacklightPortMode.BlacklightBridge));
                    this.m_blacklightPortDriver.RequestedBlacklightPortMode.BlacklightPortMode = this.PreviousXLightPortMode;
                }
                else
                    this.m_blacklightPortDriver.RequestedBlacklightPortMode.BlacklightPortMode = BlacklightPortMode.XLightBridge;

                return;
            }

            // Only the Blacklight and XLight physical modes are expected here.
            PriroraAssert.Assert(false);
        }

        /// <summary>Invoked when the requested blacklight port mode changes.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void RequestedBlacklightPortModeChanged(object sender, EventArgs e)
        {
            var requestedBlacklightPortMode = this.m_blacklightPortDriver.RequestedBlacklightPortMode.BlacklightPortMode;

            // With no mismatch, the request is copied to Configured and Requested goes back to
            // None. Requested stays set only while a conflict is pending.
            if (!this.ModeMismatch() && requestedBlacklightPortMode != BlacklightPortMode.None)
            {
                this.m_blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode =
                    this.m_blacklightPortDriver.RequestedBlacklightPortMode.BlacklightPortMode;

                // Resetting to None raises this handler again; None skips the copy, so it ends
                // after one more pass.
                this.m_blacklightPortDriver.RequestedBlacklightPortMode.BlacklightPortMode = BlacklightPortMode.None;
            }

            // Runs after any copy, so the flag reflects the final Requested and Configured pair.
            this.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(this.ModeMismatch()), false);
        }

        /// <summary>Invoked when the configured blacklight port mode changes.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void ConfiguredBlacklightPortModeChanged(object sender, EventArgs e)
        {
            // Updated before the previous-mode memory, which does not affect the mismatch test.
            this.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(this.ModeMismatch()), false);
            var blacklightPortModeEventArgs = e as BlacklightPortModeEventArgs;
            PriroraAssert.Assert(blacklightPortModeEventArgs != null);
            var newMode = blacklightPortModeEventArgs.EnumValue;

            // The new mode is remembered for whichever connector it belongs to, for use in
            // PhysicalPortModeChanged.
            if (this.PreviousBlacklightPortMode != newMode && newMode.IsPhysicalBlacklightMode())
            {
                this.PreviousBlacklightPortMode = newMode;
            }

            if (this.PreviousXLightPortMode != newMode && newMode.IsPhysicalXLightMode())
            {
                this.PreviousXLightPortMode = newMode;
            }
        }

        private void DetectedDeviceTypeChanged(object sender, EventArgs e)
        {
            this.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(this.ModeMismatch()), false);
        }

        /// <summary>Determines whether the desired mode differs from the detected mode.</summary>
        /// <returns>A value indicating whether the mode is mismatched</returns>
        private bool ModeMismatch()
        {
            var configured = this.m_blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode;
            var requested = this.m_blacklightPortDriver.RequestedBlacklightPortMode.BlacklightPortMode;

            // A pending request takes priority over Configured.
            var desired = (requested != BlacklightPortMode.None) ? requested : configured;
            var detected = this.m_blacklightPortDriver.DetectedMode;

            // With no device detected, there is never a conflict. For example, desired
            // BlacklightSoftware and detected LegacyXLight gives true; detected None gives false.
            var flag = (desired != detected) && (detected != BlacklightPortMode.None);

            return flag;
        }
    }
}
