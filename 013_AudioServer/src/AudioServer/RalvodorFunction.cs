/*
 * BuilderSerializer is a text-valued function owned by a ComponentOptions block, saved in snapshot
 * storage through the owner's AutoSection. ToolboxLayout is its assigner. It displays the value as
 * a string labelled "EyeC" and, on input, copies the incoming text into a new value. Hardware
 * updates only write a verbose trace through the owner's trace source.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class BuilderSerializer : GenericFunction
    {
        private readonly ComponentOptions block;

        internal BuilderSerializer(string name,
             AssignerRegularity regularity, int regular, int subIndex, ValueEventArgs initialValue, ComponentOptions owner)
           : base(initialValue, false)
        {
            this.block = owner;
            // The block must be assigned before SetFunctions, because the storage argument reads
            // block.AutoSection.
            SetFunctions(new ToolboxLayout(name, regularity, regular, subIndex, this),
                new SnapshotStorageGenericStorage(this, block.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        public ComponentOptions DisposeContext
        {
            get { return block; }
        }

        public TextValueEventArgs AttachConnection
        {
            // This is null whenever the current value is not a TextValueEventArgs.
            get { return CurrentValue as TextValueEventArgs; }
        }


        /// <summary>
        /// Nothing is sent anywhere. The method only logs the regularity, index and current value.
        /// </summary>
        protected override void UpdateHardware()
        {
            ComponentOptions.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "RalvodorFunction: Update Hardware called for {0} {1}, current display: {2}",
                GenericAssignerFunction.Regularity.ToString(),
                GenericAssignerFunction.Regular, CurrentValue);
        }
    }

    internal class ToolboxLayout : GenericAssignerFunction
    {
        private readonly BuilderSerializer function;

        public ToolboxLayout(string name, AssignerRegularity regularity, int regular, int subIndex, BuilderSerializer owner)
           : base(name, regularity, regular, subIndex,
            DisplayAs.DisplayAsString, new string[] { "EyeC" }, owner, DisplayUnits.DisplayUnitsUnknown)
        {
            this.function = owner;
        }

        private static SeverityTraceSource trace = new SeverityTraceSource("RalvodorGenericAssignerFunction");

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
            ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal,
            out bool ignoreAction)
        {
            var inputChange = linkedRawInputVal as TextValueEventArgs;
            // This may be null; it is used only in the trace message below.
            var currentChange = currentUngroupedValue as TextValueEventArgs;
            // Non-text input is logged with a stack trace and then rejected by throwing.
            if (inputChange == null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "linkedRawInputVal is not a TextValueEventArgs");
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "StackTrace:\n{0}", Environment.StackTrace);
                throw new ArgumentOutOfRangeException("linkedRawInputVal is not a TextValueEventArgs");
            }

            trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "processing an input {0} current is {1}",
                inputChange, currentChange);

            // Text input is never ignored.
            ignoreAction = false;

            // A fresh value carrying only the incoming text is returned, so the current value
            // plays no part in the result.
            return new TextValueEventArgs(inputChange.TxtValue);
        }
    }
}
