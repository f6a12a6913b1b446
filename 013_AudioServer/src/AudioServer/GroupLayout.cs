namespace AudioServer
{
    using System;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>
    /// Allows the action to pass through only for preset path filter values and ignores every other
    /// input.
    /// </summary>
    internal class GroupLayout
        : GenericAssignerFunction
    {
        static readonly SeverityTraceSource parentCaption = new SeverityTraceSource("PathPresetStoreRecallFilterAssignerFunction");

        public GroupLayout(string assignerName, AssignerRegularity regularity, int ctrlId,
                           int blockInstance, string[] fullNamePath, NetworkOptions genericFunction)
            : base(assignerName, regularity, ctrlId, blockInstance, DisplayAs.Integer, fullNamePath,
                   genericFunction, NumericDisplayStyle.Integer)
        {
            parentCaption.TraceEvent
                (System.Diagnostics.TraceEventType.Verbose, 0,
                 "Creating PathPresetStoreRecallFilterAssignerFunction");
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
                                                      ValueEventArgs currentUngroupedValue,
                                                      ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            parentCaption.TraceEvent
                (System.Diagnostics.TraceEventType.Verbose, 0,
                 String.Format("PathPresetStoreRecallFilterAssignerFunction.AssignerAction called with {0}", linkedRawInputVal));

            // Any input is ignored by default, including null.
            ignoreAction = true;

            var inputArgs = linkedRawInputVal as PresetPathFiltersValueEventArgs;
            if (inputArgs != null)
            {
                ignoreAction = false;
            }

            // The input is returned as it is; only the ignore flag depends on its type.
            return linkedRawInputVal;
        }
    }
}
