/*
 * This control turns prepare and display updates into one LegendOrLabelChanged text event. Prepare
 * stores its arguments. When DisplayAs is anything other than DisplayAsNothing, the legend comes
 * from those arguments: the longest one, or one that fits MaxLegendLength. An invalid output
 * clears the legend instead. Display produces text only while no prepare has arrived or the last
 * one was DisplayAsNothing, and even then only when that prepare marked the output valid. Changing
 * MaxLegendLength re-issues the legend from the stored prepare.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib {
    /// <summary>
    /// An Assigner control of type event for a manager input.
    /// </summary>
    /// <seealso cref="EventAssignerControl"/>
    public class LegendOrLabelEventAssignerControl : EventAssignerControl {
        /// <inheritdoc />
        public LegendOrLabelEventAssignerControl(ControlId controlId, int? maxLegendLength = null) :
            base(controlId) {
            MaxLegendLength = maxLegendLength;
        }
        /// <inheritdoc />
        public LegendOrLabelEventAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
            int? maxLegendLength = null) : this(
                new ControlId(name, regularity, regular, index), maxLegendLength) {
        }

        /// <summary>
        /// The source is created at Warning level, so the Error trace in Display is written.
        /// </summary>
        private static readonly SeverityTraceSource myTrace = new SeverityTraceSource("LegendOrLabelEventAssignerControl", SourceLevels.Warning);

        /// <summary>
        /// Raised by Display and Prepare in response to a change in displayed value
        /// </summary>
        public event EventHandler<TextValueEventArgs> LegendOrLabelChanged;

        /// <summary>
        /// The maximum legend length that the associated control can take e.g. LlogLlama LCD menus go LLOG...LLAMA
        /// </summary>
        public int? MaxLegendLength {
            get => maxLegendLength;
            // Setting the limit immediately re-dispatches a legend from the stored prepare
            // arguments. If no such arguments are stored, or they are DisplayAsNothing, no event
            // is raised.
            set {
                maxLegendLength = value;
                // The field is copied once, so the check and the call both use the same arguments
                // even if Prepare replaces them in the meantime.
                PrepareEventArgs lastPrepareEventArgs = this.lastPrepareEventArgs;
                if (PossibleSettings(lastPrepareEventArgs))
                    PrepareLegend(lastPrepareEventArgs);
            }
        }
        private int? maxLegendLength;

        private PrepareEventArgs lastPrepareEventArgs;

        /// <inheritdoc/>
        public sealed override void Send(ValueEventArgs e) {
            // The override only forwards to the base, and sealing it prevents subclasses from
            // changing how values are sent.
            base.Send(e);
        }

        /// <inheritdoc/>
        public override void Display(ValueEventArgs e) {
            base.Display(e);
            // Legends driven by prepare arguments take precedence, so a value is ignored here when
            // the last prepare selected a legend.
            if (PossibleSettings(lastPrepareEventArgs))
                return;

            string tmpLegend = string.Empty;
            // With no prepare received, the null-conditional comparison is false, and an empty
            // legend is dispatched.
            if (lastPrepareEventArgs?.OutputValid == OutputValidity.OutputValid) {
                if (e is TextValueEventArgs td) {
                    tmpLegend = td.TxtValue;
                } else {
                    // A non-text value is logged, but an empty legend is still dispatched below.
                    myTrace.TraceEvent(TraceEventType.Error, "Display requires Text Value, received {0}", e.GetType());
                }
            }

            DispatchSettings(tmpLegend);
        }
        /// <inheritdoc />
        public override void Prepare(PrepareEventArgs e) {
            base.Prepare(e);
            // The arguments are stored after the PrepareChanged handlers have run, and they are
            // later used by Display and the MaxLegendLength setter.
            lastPrepareEventArgs = e;

            // A valid output with DisplayAsNothing dispatches nothing here. The text then comes
            // later through Display.
            if (PossibleSettings(e)) {
                PrepareLegend(e);
            } else if (e.OutputValid != OutputValidity.OutputValid) {
                //output causes no legend to be present
                DispatchSettings(string.Empty);
            }
        }

        private bool PossibleSettings(PrepareEventArgs prepareEventArgs) {
            // Null is treated like DisplayAsNothing, so neither case selects a legend from prepare
            // arguments.
            return prepareEventArgs != null && prepareEventArgs.DisplayAs != DisplayAs.DisplayAsNothing;
        }

        private void PrepareLegend(PrepareEventArgs prepareEventArgs) {
            // A null limit means the longest legend is used without any length restriction.
            if (maxLegendLength != null)
                DispatchSettings(prepareEventArgs.LegendNotLongerThan(maxLegendLength.Value, false));
            else
                DispatchSettings(prepareEventArgs.LongestLegend());
        }

        private void DispatchSettings(string legend) {
            DispatchSettings(new TextValueEventArgs(legend));
        }

        private void DispatchSettings(TextValueEventArgs args) {
            // If nothing is subscribed, the legend text is discarded.
            LegendOrLabelChanged?.Invoke(this, args);
        }
    }
}
