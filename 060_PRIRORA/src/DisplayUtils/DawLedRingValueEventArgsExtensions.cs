/*
 * Renders a DAW LED ring value as display text. It shows either the numeric LedValue with a centre
 * marker or a row of code page 437 characters, one for each LED.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils
{
    // Miscellaneous extension methods
    internal static class DawLedRingValueEventArgsExtensions
    {
        internal static string ToLedRingText(this DawLedRingValueEventArgs realValueEventArgs, int? finalComponent = null)
        {
            // Each bool in leds stands for one LED. Its Count sets the width of the bar text and
            // the position of the centre slot.
            var leds = realValueEventArgs.GetIndividualLedStates();
            var centreLedState = realValueEventArgs.CentreLedState;
            string ret;
            // A finalComponent smaller than the LED count selects the short numeric form. A null
            // value, or one of at least leds.Count, selects the bar. Example: with 11 LEDs, 8
            // gives the number and 11 gives the bar.
            if (finalComponent.HasValue && finalComponent.Value < leds.Count)
            {
                // LED value, marked with '*' when the centre LED is on
                ret = $"{realValueEventArgs.LedValue}{(realValueEventArgs.CentreLedState ? "*" : string.Empty)}";
            }
            else
            {
                // One character per LED
                var stringBuilder = new System.Text.StringBuilder();
                // Integer division picks the middle slot: 11 LEDs give index 5, and 10 LEDs give
                // index 4, the lower of the two middle slots. With no LEDs the loop never runs and
                // the text is empty.
                var halfwayIndex = (leds.Count - 1) / 2;
                for (var i = 0; i < leds.Count; i++)
                {
                    string ledText;
                    var encoding = System.Text.Encoding.GetEncoding(437);
                    // The centre position uses its own character when CentreLedState is true
                    if (i != halfwayIndex || !centreLedState)
                    {
                        // Outside the centre slot, true and false select different characters.
                        // While CentreLedState is true, the centre slot's own state is ignored.
                        ledText = leds[i] ? encoding.GetString(new byte[] { 219 }) : encoding.GetString(new byte[] { 176 });
                    }
                    else
                    {
                        ledText = encoding.GetString(new byte[] { 223 });
                    }

                    stringBuilder.Append(ledText);
                }

                ret = stringBuilder.ToString();
            }
            return ret;
        }
    }
}
