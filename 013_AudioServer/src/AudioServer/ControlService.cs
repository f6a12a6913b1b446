/*
 * Defines a filter function that holds a preset-path filter value and passes it on to a
 * PageInvoker, plus its assigner, which lets only PresetPathFiltersValueEventArgs inputs through.
 * The function's constructor uses SetFunctions to attach the assigner, a showfile storage of Misc
 * type and no grouping. UpdateHardware, the base class hook it overrides, sends CurrentValue to
 * the target's ToggleDirectory. The assigner returns every input unchanged but sets ignoreAction
 * for any other argument type, so only filter values take effect.
 */
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    class PathPresetFilterFunction : GenericFunction
    {
        private static readonly SeverityTraceSource s_Trace = new SeverityTraceSource("PathPresetStoreRecallFilterFunction");

        /// <summary>
        /// Receives the current filter value; it may be null, and then UpdateHardware forwards
        /// nothing.
        /// </summary>
        private readonly PageInvoker m_filterTarget;

        public PathPresetFilterFunction(string fullName, AssignerRegularity regularity, int minValue, int maxValue, ValueEventArgs initialValue, PageInvoker filterTarget)
            : base(initialValue, false)
        {
            #region Constructor
            s_Trace.TraceEvent(TraceEventType.Verbose, 0, "Creating PathPresetStoreRecallFilterFunction");

            m_filterTarget = filterTarget;
            // The assigner gets a single display name and this function as its owner.
            SetFunctions(new PathPresetFilterAssignerFunction(fullName, regularity, minValue, maxValue, new[] { "PPFl" }, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                new NoGenericGrouping(this));
            #endregion
        }

        protected override void UpdateHardware()
        {
            #region UpdateHardware
            s_Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateHardware called");

            // The null-conditional call means that without a target the value is kept but not
            // forwarded.
            m_filterTarget?.ToggleDirectory(CurrentValue);
            #endregion
        }

    }

    class PathPresetFilterAssignerFunction : GenericAssignerFunction
    {
        private static readonly SeverityTraceSource s_Trace = new SeverityTraceSource("PathPresetStoreRecallFilterAssignerFunction");

        public PathPresetFilterAssignerFunction(string fullName, AssignerRegularity regularity, int minValue, int maxValue, string[] displayNames, PathPresetFilterFunction owner)
            : base(fullName, regularity, minValue, maxValue, DisplayAs.DisplayAsString, displayNames, owner, DisplayUnits.DisplayUnitsUnknown)
        {
            #region Constructor
            s_Trace.TraceEvent(TraceEventType.Verbose, 0, "Creating PathPresetStoreRecallFilterAssignerFunction");
            #endregion
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            #region AssignerAction
            s_Trace.TraceEvent(TraceEventType.Verbose, 0, $"PathPresetStoreRecallFilterAssignerFunction.AssignerAction called with {linkedRawInputVal}");

            // Ignoring is the default, and only the matching case below clears it, so any other
            // type, and null (a type pattern never matches null), stays ignored.
            ignoreAction = true;

            switch (linkedRawInputVal)
            {
                case PresetPathFiltersValueEventArgs _:
                    ignoreAction = false;
                    break;
            }
            // The input comes back as it was, whether or not it is ignored.
            return linkedRawInputVal;
            #endregion
        }
    }
}
