/*
 * Drives one panel LED for a selectable item and turns a switch press into a selection request.
 * Input takes switch events and, on press or hold, hands this function's regularity and regular to
 * the ConditionTable given at construction. ClearStream later reads that table's current pair. It
 * sends a blinking LED when the pair matches this function and a steady one otherwise, so the LED
 * only changes when ClearStream is called.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// This is an AssignerFunction intented for monitoring and writing
    /// state of LEDs on control panels
    /// </summary>
    internal class MenuResolver : PRIRORA.AssignerLib.AssignerFunction
    {
        /// <summary>
        /// Shared table that holds the current selection; both Input and ClearStream go through it.
        /// </summary>
        private readonly ConditionTable selector; //this function is subservient to this node

        public MenuResolver(
            string queryID,
            AssignerRegularity activeFont,
            int sessionCache,
            int uriHandle,
            ConditionTable pathCache)
            :
            base(queryID, activeFont, sessionCache, uriHandle,
            DisplayAs.DisplayAs_LED,
            notSelected, // Use as initial values for superclass.
            InputValidity.SelectRegularity,OutputValidity.FreeAssignable,
            DisplayUnits.Absolute, LedColourType.Off, true)
        {
            AddLegends(new string[] { "Sel" });
            this.selector = pathCache;
        }

        //
        // Trace
        //
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BusSelectSwitchFunction", true);

        /// <summary>
        /// Steady LED, also passed to the base constructor as the initial display value, which
        /// works because static fields are set before any instance constructor runs.
        /// </summary>
        private static readonly LedValueEventArgs notSelected
            = new LedValueEventArgs(LedStatus.On, LedColourType.Off, LedColourType.Off);

        private static readonly LedValueEventArgs selected
            = new LedValueEventArgs(LedStatus.Blink, LedColourType.Off, LedColourType.Off);

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
            if (switchValue == null)
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Input() received unsupported value {0}.",
                    e);
                return;
            }

            // Both press and hold request the selection; any other switch state does nothing.
            if (switchValue.SwitchValue == SwitchEventType.Pressed
                || switchValue.SwitchValue == SwitchEventType.Held)
            {
                this.selector.AllocateDatabase(this.Regularity, this.Regular);
            }
        }

        public void ClearStream()
        {
            RegularAndRegularity current
                = this.selector.CloseEditor;

            // Example: with this function on regular 3 and the table's current pair on regular 3
            // of the same regularity, selected (blink) is sent; any other pair gives notSelected.
            LedValueEventArgs led
                    = (current.Regularity == this.Regularity
                       && current.Regular == this.Regular) ? selected : notSelected;

            this.SendToDisplays(led);
        }
    }
}
