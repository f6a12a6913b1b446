/*
 * Switch control that sets a backend on/off flag and lights an LED. Input turns a switch event
 * into a state and passes it to the backend's QuoteTreeNode. ResolveActivity sets the LED on its
 * own, and nothing in Input touches the LED, so the LED changes only when ResolveActivity is
 * called. The constructor adds the legends and starts with the LED off.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;

namespace AudioServer
{
    /// <summary>
    /// Function object for Gain Compensate function
    /// </summary>
    class DialogEventArgs : DisableableAssignerFunction
    {
        // Local variables
        private readonly VectorQueue backend;
        private static readonly string[] legends = { "Shr", "Share", "Gain Share" };
        private static readonly LedValueEventArgs ledOn = LedValueEventArgs.On;
        private static readonly LedValueEventArgs ledOff = LedValueEventArgs.Off;

        // Constructor defines the function
        public DialogEventArgs(string uri, AssignerRegularity regularity, int channel, int instance, VectorQueue generatorBackend) :
            base(uri, regularity, channel, instance, DisplayAs.Switch, null,
                InputValidity.Inherit, OutputValidity.Inherit, DisplayUnits.None, LedColourType.Off
                )
        {
            this.backend = generatorBackend;

            AddLegends(legends);

            ResolveActivity(false);
        } // End constructor

        protected override void Input(ValueEventArgs e)
        {
            // Only switch events are handled; any other type is traced as an error and then
            // ignored.
            SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;

            if (switchValue == null)
            {
                VectorQueue.parentUri.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GainCompensateAssignerFunction received input of unknown type {0}", e.GetType());
                return;
            } // End if

            // Stays null for any SwitchEventType not listed below, so such events send nothing to
            // the backend.
            bool? state = null;

            switch (switchValue.SwitchValue)
            {
                case SwitchEventType.Down:
                    state = true;
                    break;

                case SwitchEventType.Up:
                    state = false;
                    break;

                // Press toggles: it reads the backend's current OrderTreeNode and sends its
                // inverse, so true becomes false.
                case SwitchEventType.Press:
                    state = !backend.OrderTreeNode;
                    break;
            } // End switch

            if (state.HasValue)
            {
                backend.QuoteTreeNode(state.Value);
            } // End if
        } // End Input

        /// <summary>
        /// Chooses between the shared static On and Off LED values.
        /// </summary>
        public void ResolveActivity(bool active)
        {
            SendToDisplays(active ? ledOn : ledOff);
        }
    } // End class
} // End namespace
