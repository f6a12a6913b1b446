using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.OscControl.Assigner;

namespace AudioServer
{
    /// <summary>
    /// An Assigner function that simply drives a LED.
    /// </summary>
    class LedSwitchFunction : AssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LedSwitchFunction"/> class.
        /// </summary>
        /// <param name="txtValue">The full name.</param>
        /// <param name="instanceId">Instance ID.</param>
        /// <param name="id">Assigner ID.</param>
        /// <param name="tabId">Tab ID.</param>
        /// <param name="activeNames">The legends.</param>
        public LedSwitchFunction(string txtValue, AssignerRegularity instanceId, int id, int tabId, string[] activeNames)
            : base(txtValue, instanceId, id, tabId, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsInches, default(LedColourType), true)
        {
            // The legends passed in, such as "Play" for the play switch, are the names shown for
            // the switch.
            AddLegends(activeNames);
        }

        /// <summary>
        /// Handles Assigner input events.
        /// </summary>
        /// <param name="e">The value event args.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Only switch values are forwarded; any other input type is ignored.
            if (e is SwitchValueEventArgs value)
            {
                // The null-conditional call means input with no subscribers is dropped without
                // error.
                SwitchChanged?.Invoke(this, value);
                return;
            }
        }

        /// <summary>
        /// Drives the LED on or off.
        /// </summary>
        /// <param name="displayOn">If set to <c>true</c> then display LED is on.</param>
        public void SetLed(bool displayOn)
        {
            // Sends only to displays, so setting the LED does not raise SwitchChanged.
            this.SendToDisplays(displayOn ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        /// <summary>
        /// The led switch instance event.
        /// </summary>
        public event EventHandler<SwitchValueEventArgs> SwitchChanged;
    }
}
