namespace AudioServer
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// A switch generic assigner function that also propagates dim activation
    /// values to downstream dim policies (the auto around etc).
    /// </summary>
    class ResourceContext : SwitchGenericAssignerFunction
    {
        #region Fields

        /// <summary>
        /// Receives the On/Off state that is mirrored from this switch and from dim activation.
        /// </summary>
        private readonly PluginDictionary lastHandlerAndreasonCount;
        /// <summary>
        /// Set only when a dim activation turned this switch on while the policies were not already
        /// on locally, so that deactivation turns off only a switch it turned on.
        /// </summary>
        private bool variableHeaderAndreasonCount;
        #endregion

        #region Constructors

        public ResourceContext(
          string nameToken,
          AssignerRegularity reasonCount,
          int syncObjectLength,
          int activeKeywords,
          string[] activeNames,
          PluginDictionary colorEnabled)
          : base(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames, colorEnabled)
        {
            this.lastHandlerAndreasonCount = colorEnabled;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Handles a value event from upper layer, and calls NotifyFrameworkListeners to push the value
        /// down to the content of this centre section object.
        /// </summary>
        /// <param name="currentDisplayValue">The unanalysed value from upper layer.</param>
        /// <param name="currentUngroupedValue">The analysed value.</param>
        /// <param name="linkedRawInputVal">The ungrouped raw input val.</param>
        /// <param name="ignoreAction">if set to <c>true</c> the action generated from this value will be ignored (but grouping etc still functions).</param>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            SwitchValueEventArgs d = linkedRawInputVal as SwitchValueEventArgs;
            BoolValueEventArgs e = currentUngroupedValue as BoolValueEventArgs;

            // Only a raw switch event paired with an analysed bool updates the policies; any other
            // value types go straight to the base class.
            if (d != null && e != null)
            {
                if (d.SwitchValue == SwitchEventType.On)
                {
                    // States other than On and Off leave the policies unchanged.
                    this.lastHandlerAndreasonCount.AttachStub();
                }
                else if (d.SwitchValue == SwitchEventType.Off)
                {
                    this.lastHandlerAndreasonCount.ReplaceDockingPane();
                }
            }

            return base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
        }

        /// <summary>
        /// Called by the dim activation so that this action can keep the dim policies in
        /// sync etc.
        /// </summary>
        /// <param name="nameToken">if set to <c>true</c> this interlock has been activated.</param>
        public void SearchEditor(bool nameToken)
        {
            if (nameToken)
            {
                // This must be read before Input(On), because that call can reach AssignerAction,
                // which calls AttachStub and changes LocallyOnWithoutGrouping.
                this.variableHeaderAndreasonCount = !this.lastHandlerAndreasonCount.LocallyOnWithoutGrouping;
                this.Input(SwitchValueEventArgs.On);
                this.lastHandlerAndreasonCount.AttachStub();
            }
            else
            {
                if (this.variableHeaderAndreasonCount)
                {
                    this.Input(SwitchValueEventArgs.Off);
                    this.variableHeaderAndreasonCount = false;
                }

                // Runs on every deactivation, even when the switch was already on before
                // activation and so stays on.
                this.lastHandlerAndreasonCount.ReplaceDockingPane();
            }
        }

        /// <summary>
        /// Sets the led states.  Useful for controlling the controller's led switch states
        /// without those effects being the same as the function's.
        /// </summary>
        /// <param name="nameToken">The yellow led value or null to not update.</param>
        public void SortStub(LedValue nameToken)
        {
            // Only the yellow LED is set; a null argument falls back to the default off value
            // instead of leaving the LED unchanged.
            this.SetLedStates(null, nameToken ?? s_defaultOffLedValue, null);
        }
        #endregion
    }
}
