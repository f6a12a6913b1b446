/*
 * Builds a radio-button set of blue LED functions numbered 1 to count. Switch input on a button
 * asks the table to change its selection. The table turns every other button off before setting
 * the requested one, and unless AllowNoSelection is set a lit button cannot be switched off.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace GraphicsAssigner
{
    public class OutlineTable
    {
        readonly Dictionary<int, ButtonFunction> buttons;
        private bool allowNoSelection;

        public OutlineTable(string name, int count, AssignerRegularity regularity = AssignerRegularity.Regular, int location = 0, int? selectedIndex = null)
        {
            // Keys equal the numbers in each FunctionId. Only the button whose number equals
            // selectedIndex starts lit; with no selectedIndex, or one outside 1 to count, none
            // does.
            this.buttons = System.Linq.Enumerable.Range(1, count).ToDictionary(index => index, index => new ButtonFunction(new FunctionId(name, regularity, location, index), selectedIndex.HasValue && selectedIndex.Value == index, OnSelectionRequested));
        }

        public bool AllowNoSelection { get { return allowNoSelection; } set { allowNoSelection = value; } }

        private void OnSelectionRequested(ButtonFunction button, bool selected)
        {
            if (button.IsSelected == selected)
                return;

            // Example: with buttons 1 to 3 and 2 lit, toggling 3 clears 1 and 2 and lights 3;
            // toggling 2 instead is refused here unless AllowNoSelection is true.
            if (button.IsSelected && !AllowNoSelection)
                return;

            foreach (var other in System.Linq.Enumerable.Where(this.buttons.Values,
                                                               other => !object.ReferenceEquals(other, button)))
                other.IsSelected = false;

            button.IsSelected = selected;
        }

        private class ButtonFunction : AssignerFunction
        {
            private readonly Action<ButtonFunction, bool> selectionRequested;
            public ButtonFunction(FunctionId functionId, bool selected, Action<ButtonFunction, bool> onSelectionRequested) 
				: base(functionId, DisplayAs.LedNumber, selected ? SelectedLed : DeselectedLed, InputValidity.NoReturn, OutputValidity.NoReturn, DisplayUnits.None)
            {
                selectionRequested = onSelectionRequested;
            }

            private static readonly LedValueEventArgs SelectedLed = new LedValueEventArgs(LedStatus.On, LedColourType.Blue);
			private static readonly LedValueEventArgs DeselectedLed = new LedValueEventArgs(LedStatus.Off, LedColourType.Blue);

            /// <summary>
            /// IsSelected reads the last value sent to displays, so the selection lives in the
            /// display value, seeded by the LED passed to the base constructor.
            /// </summary>
            private LedValueEventArgs LastLedValue { get { return LastDisplayedValue as LedValueEventArgs; } }

            public bool IsSelected
            {
                get { return LastLedValue.LedStatus == LedStatus.On; }
                set
                {
                    var status = value ? LedStatus.On : LedStatus.Off;
                    if (LastLedValue.LedStatus == status)
                        return;

                    // Only changes are sent, so setting the same state twice sends nothing.
                    SendToDisplays(new LedValueEventArgs(status, LedColourType.Blue));
                }
            }

            protected override void Input(ValueEventArgs e)
            {
                var switchValue = e as SwitchValueEventArgs;
                if (switchValue == null)
                    return;

                // Toggle asks for the opposite state; SwitchOn and SwitchOff only ask when the
                // button is not already there. Non-switch values and other switch types are
                // ignored.
                switch (switchValue.SwitchValue)
                {
                    case SwitchEventType.Toggle:
                        selectionRequested(this, !IsSelected);
                        break;

                    case SwitchEventType.SwitchOn:
						if (IsSelected)
							break;
                        selectionRequested(this, true);
                        break;

                    case SwitchEventType.SwitchOff:
                        if (IsSelected)
                            selectionRequested(this, false);
                        break;
                }
            }
        }
    }
}
