/*
 * Turns a DAW LED ring value event into text. It draws one character per LED, or, when the ring
 * has more LEDs than the allowed width, shows the numeric LED value instead.
 */
namespace PRIRORA.DisplayUtils
{
    using System;
    using System.Text;

    using PRIRORA.Assigner;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Constants;

    /// <summary>
    /// Class DisplayStringFromDawLedRing.
    /// </summary>
    internal static class DawLedRingDisplayHelper
    {
        internal static string LedRingDisplayString(this DawLedRingValueEventArgs baseArgs, int? maxBaseLengthBeforeDots = null)
        {
            var ledStates = baseArgs.GetIndividualLedStates();
            bool middleIsHighlighted = baseArgs.CentreLedState;

            string result;
            // A null limit always draws the picture. A limit below the LED count gives LedValue
            // with a trailing asterisk while the centre LED is lit.
            if (maxBaseLengthBeforeDots != null && maxBaseLengthBeforeDots.Value < ledStates.Count)
            {
                result = string.Format("{0}{1}", baseArgs.LedValue, baseArgs.CentreLedState ? "*" : string.Empty);
            }
            else
            {
                var sb = new StringBuilder();
                // Integer halving picks the middle: 11 LEDs give index 5 and 10 LEDs give index 4.
                int middle = (ledStates.Count - 1) / 2;
                for (int index = 0; index < ledStates.Count; index++)
                {
                    string chr;
                    var encoding = Encoding.GetEncoding("437");
                    // Only the middle LED, and only while the centre state is set, gets the third
                    // character.
                    if (index != middle || !middleIsHighlighted)
                    {
                        chr = ledStates[index] ? encoding.GetString(new byte[] { 219 }) : encoding.GetString(new byte[] { 176 });
                    }
                    else
                    {
                        chr = encoding.GetString(new byte[] { 223 });
                    }

                    sb.Append(chr);
                }

                result = sb.ToString();
            }

            return result;
        }
    }
}
