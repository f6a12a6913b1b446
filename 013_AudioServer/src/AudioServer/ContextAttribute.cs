namespace AudioServer
{
    using System;
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides an implementation of GenericAssignerFunction to allow setting the value on a
    /// ToolbarEventArgs.
    /// </summary>
    internal class ContextAttribute : GenericAssignerFunction
    {
        /// <summary>
        /// The wrapped ToolbarEventArgs.
        /// </summary>
        private readonly ToolbarEventArgs function;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContextAttribute"/> class.
        /// </summary>
        /// <param name="name">The name for the AssignerFunction.</param>
        /// <param name="regularity">The regularity of the AssignerFunction.</param>
        /// <param name="colour">The colour of the AssignerFunction.</param>
        /// <param name="group">The group of the AssignerFunction.</param>
        /// <param name="legend">Assigner Key Label.</param>
        /// <param name="function">The wrapped ToolbarEventArgs.</param>
        public ContextAttribute(
            string name,
            AssignerRegularity regularity,
            int colour,
            int group,
            string legend,
            ToolbarEventArgs function) :
                base(
                    name,
                    regularity,
                    colour,
                    group,
                    DisplayAs.DisplayAsPathDisplayNumMap,
                    new string[] { legend },
                    function,
                    DisplayUnits.DisplayUnitsUnknown)
        {
            // Every action reads ListSolution through this reference, so it must not be null.
            PriroraAssert.Assert(function != null);
            this.function = function;
        }

        /// <summary>
        /// Overload for the required assigner action, but in this case it simply setsthe
        /// value that will be held in the ToolbarEventArgs.
        /// </summary>
        /// <param name="currentDisplayValue">Number to display based on grouped value.</param>
        /// <param name="currentUngroupedValue">Closest ungrouped value.</param>
        /// <param name="linkedRawInputVal">New requested assigner value.</param>
        /// <param name="ignoreAction">return - action not allowed.</param>
        /// <returns>Value to store in the ToolbarEventArgs.</returns>
        public override ValueEventArgs AssignerAction(
            ValueEventArgs currentDisplayValue,
            ValueEventArgs currentUngroupedValue,
            ValueEventArgs linkedRawInputVal,
            out bool ignoreAction)
        {
            ignoreAction = false;

            PathDisplayNumMapValueEventArgs num = linkedRawInputVal as PathDisplayNumMapValueEventArgs;

            if (num == null)
            {
                ConditionFactory.Trace.TraceEvent(
                    System.Diagnostics.TraceEventType.Error,
                    0,
                    "AssignerAction: linkedRawInputVal is not a PathDisplayNumMapValueEventArgs");
                ignoreAction = true;
            }
            else
            {
                // Length and duplicate checks both run, so both errors can be traced for one
                // request; any failure ignores the action.
                if (num.DisplayNumMap.Count != this.function.ListSolution.Map.Count)
                {
                    ConditionFactory.Trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Error,
                        0,
                        "Requested Map has wrong number of elements: {0}",
                        num.DisplayNumMap.Count);
                    ignoreAction = true;
                }

                if (PathDisplayNumMapValueEventArgs.MapContainsDuplicates(num.DisplayNumMap))
                {
                    ConditionFactory.Trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Error,
                        0,
                        "Requested map contains duplicate display numbers for {0}.",
                        this.Regularity);
                    ignoreAction = true;
                }
            }

            // The value is returned even when the action is ignored, and callers must check
            // ignoreAction.
            return num;
        }
    }
}
