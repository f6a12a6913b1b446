using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Simple assigner function that has two states (on and off), a hot interface will for this might be a rocker button, only sending
    /// the necessary on and off message, not the press and release
    /// </summary>
    /// <remarks>
    /// This function can also be used to show on and off states to a device
    /// </remarks>
    public class ToggleSwitchFunction : AssignerFunction
    {
        /// <summary>
        /// Kept here; displays only get LED on or off through PresentStateToDisplays.
        /// </summary>
        private bool state;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of function</param>
        /// <param name="regularity">Regularity of function</param>
        /// <param name="regular">Regular of function</param>
        /// <param name="index">Index of function</param>
        /// <param name="legends">Optional array of display legends</param>
        /// <param name="initialState">Initial state of the switch (on)</param>
        public ToggleSwitchFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends = null, bool initialState = false)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, addFunction: true)
        {
            if (legends != null)
            {
                // add some legends
                AddLegends(legends);
            }

            // set the state
            state = initialState;
            // Sends the starting state at once, since the base got no initial value.
            PresentStateToDisplays();
        }

        // ReSharper disable once ParameterHidesMember
        protected internal override void Input(ValueEventArgs e)
        {
            // Other arg types are ignored.
            if (e is SwitchValueEventArgs swe)
            {
                // we only transmit on and off states
                var transmit = false;
                // Only Toggle, On and Off change state; any other switch event leaves it as is and
                // sends nothing.
                if (swe.SwitchValue == SwitchEventType.Press)      // invert our state
                {
                    // flip the state and send it out
                    state = !state;
                    transmit = true;
                }
                else if (swe.SwitchValue == SwitchEventType.On)      // on
                {
                    // turn it on
                    state = true;
                    transmit = true;
                }
                else if (swe.SwitchValue == SwitchEventType.Off)      // off
                {
                    // turn it off
                    state = false;
                    transmit = true;
                }

                // send the current state to our children
                if (transmit)
                {
                    // Repeated On or Off still re-sends, even when the state is unchanged.
                    PresentStateToDisplays();
                }
            }
        }

        private void PresentStateToDisplays()
        {
            // The base colour is not used; only the shared On and Off values are sent.
            SendToDisplays(state ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }
    }
}
