/*
 * Scroll assigner function that turns scroll input into a Scrolled event. The name-based
 * constructor builds a FunctionId and defers to the id-based one, which adds any legends. Input
 * that is not a ScrollValueEventArgs only logs a warning. Collation makes sure the prepare data is
 * a ScrollPrepareEventArgs before the base fills it.
 */
using System;
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib {
    public class EventScrollAssignerFunction : AssignerFunction {
        /// <summary>
        /// One trace source is shared by every instance and filters at Information level, so
        /// warnings pass.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(nameof(EventScrollAssignerFunction), SourceLevels.Information);

        public event EventHandler<ScrollValueEventArgs> Scrolled;

        public EventScrollAssignerFunction(
            string name,
            AssignerRegularity regularity, int regular, int index,
            DisplayAs displayAs, string[] legends,
            ValueEventArgs initialValue = null,
            InputValidity inputValid = InputValidity.InputValid, OutputValidity outputValid = OutputValidity.OutputValid,
            DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown,
            LedColourType baseColour = LedColourType.Green
        )
            : this(new FunctionId(name, regularity, regular, index), displayAs, legends, initialValue, inputValid, outputValid, displayUnits, baseColour) { }

        public EventScrollAssignerFunction(
            FunctionId functionId,
            DisplayAs displayAs, string[] legends,
            ValueEventArgs initialValue = null,
            InputValidity inputValid = InputValidity.InputValid, OutputValidity outputValid = OutputValidity.OutputValid,
            DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown,
            LedColourType baseColour = LedColourType.Green
        )
            : base(functionId, displayAs, initialValue, inputValid, outputValid, displayUnits, baseColour, true) {
            if (legends != null) {
                AddLegends(legends);
            }
        }
        protected internal override void Input(ValueEventArgs e) {
            // A null input fails this pattern match and lands in the warning branch, where
            // e?.GetType() prints as empty.
            if (e is ScrollValueEventArgs typedValue) {
                // With no subscribers, the input is discarded silently.
                Scrolled?.Invoke(this, typedValue);
            } else {
                traceSource.TraceEvent(TraceEventType.Warning, 0, $"Input: Function \"{Id}\" expected {nameof(ScrollValueEventArgs)} but got {e?.GetType()}");
            }
        }

        protected override void CollatePrepareData() {
            var scrollPrepareEventArgs = PrepareData as ScrollPrepareEventArgs;
            // A missing prepare object, or one of another type, is replaced; an existing
            // ScrollPrepareEventArgs is kept.
            if (scrollPrepareEventArgs == null) {
                scrollPrepareEventArgs = new ScrollPrepareEventArgs();
                PrepareData = scrollPrepareEventArgs;
            }
            base.CollatePrepareData();
        }
    }
}
