/*
 * Drives the store's link-suspend flag from a switch and mirrors that flag on a display LED. Input
 * accepts only SwitchValueEventArgs: Off requests suspension, On clears it, and Press flips the
 * value currently read from store.LinkSuspended. The result is passed to store.InsertEmulator.
 * CloseTreeNode shows the LED on when suspended and off otherwise.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace AudioServer
{

    class LinkSuspendAssignerFunction : AssignerFunction
    {
        private readonly StoreDictionary store;
        public LinkSuspendAssignerFunction(string name, AssignerRegularity regularity, int functionIndex, int valueCount, string[] legends, StoreDictionary store)
            : base(name, regularity, functionIndex, valueCount, DisplayAs.DisplayAsSwitch, defaultValue, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Green, true)
        {

            AddLegends(legends);
            this.store = store;
        }

        private static readonly SeverityTraceSource logger = new SeverityTraceSource("LinkSuspendAssignerFunction");
        private static readonly LedValueEventArgs ledOn = LedValueEventArgs.On;
        private static readonly LedValueEventArgs ledOff = LedValueEventArgs.Off;
        /// <summary>
        /// Static initializers run in textual order, so this must stay below ledOff; otherwise it
        /// would still be null when the constructor passes it to the base class.
        /// </summary>
        private static readonly ValueEventArgs defaultValue = ledOff;
        protected override void Input(ValueEventArgs e)
        {
            var args = e as SwitchValueEventArgs;
            if (args == null)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "Received ValueEventsArgs of type {0}, need SwitchValueEventArgs.", e.GetType());
                return;
            }
            // Stays null for any switch value other than the three handled ones, and then nothing
            // is written to the store.
            var suspend = default(bool?);
            switch (args.SwitchValue)
            {
                case SwitchEventType.Off:
                    suspend = true;
                    break;
                case SwitchEventType.On:
                    suspend = false;
                    break;
                case SwitchEventType.Press:
                    // Press toggles from the store's current state rather than from a value kept
                    // here, so repeated presses alternate.
                    suspend = !store.LinkSuspended;
                    break;
            }

            if (suspend.HasValue)
            {
                store.InsertEmulator(suspend.Value);
            }
        }

        public void CloseTreeNode(bool suspended)
        {
            SendToDisplays(suspended ? ledOn : ledOff);
        }
    }
}
