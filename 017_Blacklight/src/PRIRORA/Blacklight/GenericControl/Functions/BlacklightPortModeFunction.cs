namespace PRIRORA.Blacklight.GenericControl.Functions
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using JetBrains.Annotations;
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;

    #region Documentation
    /// <user_guide level="beginner">
    /// <topic_name>
    /// Blacklight Port Mode
    /// </topic_name>
    /// <synopsis>
    /// Primary Blacklight port mode.
    /// </synopsis>
    /// <indexterm>
    /// Blacklight Port Mode
    /// </indexterm>
    /// <body>
    /// <para>
    /// The requested BLightPortMode is the one applied by the system once the Previous Blacklight Port Mode and Blacklight Port Mode Entry controls have been
    /// resolved. This is the same as the configured BlacklightPortMode if no Blacklight device is connected, or an appropriate device type, or, for
    /// advanced users only, a forced device type.
    /// </para>
    /// <para>
    /// For a list of the valid values for this function, please consult the Help. For an explanation of the physical ports operated by these modes and how
    /// to connect in each case, please consult the relevant SuperRack Installation Guide.
    /// </para>
    /// </body>
    /// </user_guide>
    #endregion Documentation
    public class BlacklightPortModeFunction :
        EnumGenericFunction<BlacklightPortMode>, IProvidesBlacklightPortMode
    {
        /// <summary>
        /// Trace source shared by every instance, including the nested assigner, which logs each
        /// accepted input at Information level.
        /// </summary>
        [NotNull]
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("BlacklightPortModeFunction", SourceLevels.Information);

        /// <summary>
        /// Lists of modes allowed for the requested and configured instances, built once when the
        /// type is first used.
        /// </summary>
        public static readonly BlacklightPortMode[] ValidRequestedModes = BlacklightPortModeHelper.ValidRequestedModes();
        public static readonly BlacklightPortMode[] ValidConfiguredModes = BlacklightPortModeHelper.ValidConfiguredModes();
        /// <summary>
        /// Short and long legends for the requested-mode instance; the configured instance uses its
        /// own pair.
        /// </summary>
        public static readonly string[] RequestedLegends = { "RBPM", "Requested BlacklightPortMode" };
        public static readonly string[] ConfiguredLegends = { "CBPM", "Configured BlacklightPortMode" };

        /// <summary>Occurs when [Blacklight port mode changed].</summary>
        public event EventHandler BlacklightPortModeChanged;

        /// <summary>Initializes a new instance of the <see cref="BlacklightPortModeFunction" /> class.</summary>
        /// <param name="functionId">The function id.</param>
        /// <param name="legends">The legends.</param>
        /// <param name="initValue">Init val.</param>
        /// <param name="validEntries">The valid entries.</param>
        /// <param name="requiresStorage">Needs Storage.</param>
        public BlacklightPortModeFunction(
            [NotNull] FunctionId functionId,
            [NotNull] [ItemNotNull] string[] legends,
            [NotNull] EnumValueEventArgs<BlacklightPortMode> initValue,
            [NotNull] [ItemNotNull] IEnumerable<BlacklightPortMode> validEntries,
            bool requiresStorage)
            : base(initValue, validEntries, false)
        {
            // Storage is chosen per instance, so only instances built with requiresStorage true
            // are saved with the show as a name token.
            SetFunctions(new BlacklightPortModeAssignerFunction(functionId, legends, this), this.CreateStorage(requiresStorage),
                new NoGenericGrouping(this));
        }

        /// <summary>Gets or sets the blacklight port mode.</summary>
        public BlacklightPortMode BlacklightPortMode
        {
            // Reads the value last applied through the base class, not a value still waiting to be
            // processed.
            get => CurrentEnumValue.EnumValue;
            // Setting the value goes through the normal pipeline with origin LinkedInput, so
            // listeners get BlacklightPortModeChanged only after UpdateHardware runs.
            set => SetValue(EnumValueEventArgs<BlacklightPortMode>.GetEnumValueEventArgs(value), false, FunctionNewValueOrigin.Unknown);
        }

        /// <summary>Updates the rendering of the function to reflect the current parameter values.</summary>
        protected override void UpdateHardware()
        {
            // This instance drives no hardware; a value change only reaches the listeners through
            // this event.
            this.RaiseBlacklightPortModeChanged();
        }

        private void RaiseBlacklightPortModeChanged()
        {
            // The event carries the assigner's Regular index, so one handler can tell which port
            // instance raised it.
            this.BlacklightPortModeChanged?.Invoke(this, new BlacklightPortModeEventArgs(this.CurrentEnumValue, ((AssignableFunction)this.GenericAssignerFunction).Id.Regular));
        }

        /// <summary>
        /// Picks show-file storage or no storage; the result is never null.
        /// </summary>
        [NotNull]
        private GenericStorage CreateStorage(bool requiresStorage)
        {
            #region Documentation
            /// <user_guide>
            /// <section>
            /// <topic_name>
            /// Blacklight Port Mode
            /// </topic_name>
            /// <synopsis>
            /// Storage for Blacklight port mode.
            /// </synopsis>
            /// <indexterm>
            /// Blacklight Port Mode
            /// </indexterm>
            /// <body>
            /// <para>
            /// The presence of storage on this function means that the Blacklight family is compatible with projects in which this function is stored as part of 
            /// the show data. Although the function name does not need to be recorded to recall projects, if there is a potential for Blacklight devices to be 
            /// reconfigured for a different purpose—in particular to use a different physical connection or enable/disable redundancy—the name token may be 
            /// saved with a project to give you warning of this intention.
            /// </para>
            /// </body>
            /// </section>
            /// </user_guide>
            #endregion // Documentation
            return requiresStorage
                ? (GenericStorage)new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc)
                : new NoGenericStorage(this);
        }

        /// <summary>
        /// GenericAssignerFunction for the Blacklight Port Mode function.
        /// </summary>
        private class BlacklightPortModeAssignerFunction : EnumGenericAssignerFunction<BlacklightPortMode>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="BlacklightPortModeAssignerFunction" /> class.
            /// </summary>
            /// <param name="functionId">The function id.</param>
            /// <param name="legends">The legends.</param>
            /// <param name="function">The Blacklight Port Mode function.</param>
            public BlacklightPortModeAssignerFunction(
                [NotNull] FunctionId functionId,
                [NotNull] string[] legends,
                [NotNull] EnumGenericFunction<BlacklightPortMode> function)
                : base(
                    functionId.Name,
                    functionId.Regularity,
                    functionId.Regular,
                    functionId.Index,
                    legends,
                    function,
                    DisplayAs.DisplayAsEnum)
            {
            }

            /// <summary>
            /// Reads value. If ignoreAction is false, returns the read value. If ignoreAction is true, returns the currentDisplayValue.
            /// </summary>
            /// <param name="currentDisplayValue">The current display value.</param>
            /// <param name="currentUngroupedValue">The current ungrouped value.</param>
            /// <param name="linkedRawInputVal">The linked raw input val.</param>
            /// <param name="ignoreAction">if set to <c>true</c> [ignore action].</param>
            /// <returns>
            /// The read value.
            /// </returns>
            [NotNull]
            public override ValueEventArgs AssignerAction(
                [NotNull] ValueEventArgs currentDisplayValue,
                [NotNull] ValueEventArgs currentUngroupedValue,
                [NotNull] ValueEventArgs linkedRawInputVal,
                out bool ignoreAction)
            {
                // The base class decides whether the input is applied; this override only adds
                // logging.
                var assignerAction = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);

                // Ignored input is returned as-is and not logged, so the trace shows only changes
                // that were applied.
                if (ignoreAction)
                {
                    return assignerAction;
                }

                // Records the raw input, the surface it came from and the value applied, for
                // tracking who changed the port mode.
                s_trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "BlacklightPortModeFunction {0} received input {1} from {2} so applying {3}.",
                    this.Name,
                    linkedRawInputVal,
                    linkedRawInputVal.SurfaceId,
                    assignerAction);

                return assignerAction;
            }
        }
    }
}
