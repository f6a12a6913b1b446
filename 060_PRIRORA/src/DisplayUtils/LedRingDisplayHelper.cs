/*
 * Renders LED ring states as text, one code page 437 glyph per LED. If a length limit is below the
 * LED count, it shows the numeric LED value instead, plus an asterisk when the centre LED is on.
 */
using System.Collections.Generic;
using System.Text;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils
{
    internal static class LedRingDisplayHelper
    {
        internal static string ToLedRingText(this DawLedRingValueEventArgs args, int? maxLength = null)
        {
            List<bool> ledStates = args.GetIndividualLedStates();
            bool centreLedOn = args.CentreLedState;
            if (maxLength.HasValue && maxLength.Value < ledStates.Count)
            {
                return string.Format("{0}{1}", args.LedValue, args.CentreLedState ? "*" : string.Empty);
            }

            var builder = new StringBuilder();
            // With 11 LEDs the centre is index 5; with 10 it is index 4.
            int centreIndex = (ledStates.Count - 1) / 2;
            for (int index = 0; index < ledStates.Count; index++)
            {
                string symbol;
                Encoding encoding = Encoding.GetEncoding("437");
                // A lit centre LED gets its own glyph, whatever its individual state.
                if (index != centreIndex || !centreLedOn)
                {
                    symbol = ledStates[index] ? encoding.GetString(new byte[] { 219 }) : encoding.GetString(new byte[] { 176 });
                }
                else
                {
                    symbol = encoding.GetString(new byte[] { 223 });
                }

                builder.Append(symbol);
            }

            return builder.ToString();
        }
    }
}
