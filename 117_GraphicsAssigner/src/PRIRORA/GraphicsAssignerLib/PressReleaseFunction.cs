using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// A switch function that runs one action when its button is pressed and another when it is
    /// released. It shows nothing by itself: its owner sends the LED state, and can make it valid or
    /// invalid as a whole.
    /// </summary>
    public class PressReleaseFunction : DisableableAssignerFunction
    {
        /// <summary>
        /// Run when the button goes down (can be null).
        /// </summary>
        public Action OnPressed { get; set; }

        /// <summary>
        /// Run when the button comes up (can be null).
        /// </summary>
        public Action OnReleased { get; set; }

        public PressReleaseFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs switchArgs = e as SwitchValueEventArgs;
            if (switchArgs == null)
            {
                return;
            }

            // The handlers are copied first, so one that is replaced meanwhile is not called half set.
            Action pressed = OnPressed;
            Action released = OnReleased;
            if (switchArgs.SwitchValue == SwitchEventType.Press && pressed != null)
            {
                pressed();
            }
            else if (switchArgs.SwitchValue == SwitchEventType.Release && released != null)
            {
                released();
            }
        }
    }
}
