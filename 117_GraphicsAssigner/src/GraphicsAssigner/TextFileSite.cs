/*
 * Keeps an on/off state driven by a switch and shows it as a steady LED. isOn starts false, and
 * the constructor adds any legends and sends the Off state at once. Input changes isOn for three
 * switch event types and then shows the new state through UpdateDisplay.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;

namespace GraphicsAssigner
{
    /// <summary>
    /// Assigner Function that shows an on/off state on its LED,
    /// toggled, set or cleared by the switch.
    /// </summary>
    public class TextFileSite : AssignerFunction
    {
        private bool isOn;
        /// <summary>
        /// The two LED event objects are static, so every instance sends the same two objects
        /// rather than new ones.
        /// </summary>
        private static readonly LedValueEventArgs offStatus = new LedValueEventArgs(LedStatus.Off);
        private static readonly LedValueEventArgs onStatus = new LedValueEventArgs(LedStatus.OnSteady);
        private void UpdateDisplay()
        {
            SendToDisplays(isOn ? onStatus : offStatus);
        }
        public TextFileSite(string funcName, AssignerRegularity regularity, int regular, int strip, string[] legends = null)
            : base(funcName, regularity, regular, strip, DisplayAs.AsLed, null, InputValidity.Any, OutputValidity.Any, DisplayUnits.Numeric, LedColourType.Off, true)
        {
            if (legends != null)
            {
                this.AddLegends(legends);
            }
            // Sends the initial Off state so the display is set before any switch input.
            UpdateDisplay();
        }
        /// <summary>
        /// When the switch is used, update the state and display it.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs sa = e as SwitchValueEventArgs;
            if (sa != null)
            {
                // Set only for the three handled switch values, so other switch events change
                // nothing and send nothing.
                bool send = false;
                // PressedToggle flips the state: from off, two toggles give on, then off. Pressed
                // forces on and Released forces off, so Pressed followed by Released shows on,
                // then off.
                if (sa.SwitchValue == SwitchEventType.PressedToggle)
                {
                    isOn = !isOn;
                    send = true;
                }
                else if (sa.SwitchValue == SwitchEventType.Pressed)
                {
                    isOn = true;
                    send = true;
                }
                else if (sa.SwitchValue == SwitchEventType.Released)
                {
                    isOn = false;
                    send = true;
                }
                if (send)
                {
                    UpdateDisplay();
                }
            }            
        }
    }
}
