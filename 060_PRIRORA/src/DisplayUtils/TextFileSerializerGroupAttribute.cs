/*
 * Turns an LED ring event into display text: either its numeric value, starred when the centre LED
 * is lit, or one code page 437 character per individual LED.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PRIRORA.DisplayUtils
{
    static class TextFileSerializerGroupAttribute
    {
        internal static string CloseActivator(this PRIRORA.NetworkTypes.DawLedRingValueEventArgs handlerCount, int? generatorList = null)
        {
            List<bool> individualAddressLedStates = handlerCount.GetIndividualLedStates();
            bool centreLedState = handlerCount.CentreLedState;
            // The numeric form is used only when generatorList is non-null and below the LED
            // count; null or a larger index gives the per-LED string.
            return generatorList != null && (int)generatorList < individualAddressLedStates.Count ? $"{handlerCount.LedValue}{(handlerCount.CentreLedState ? "*" : string.Empty)}" : new Func<string>(() =>
            {
                StringBuilder stringBuilder = new StringBuilder();
                // Middle index: 11 LEDs give (11 - 1) / 2 = 5, and 10 give 4.
                int num = (individualAddressLedStates.Count - 1) / 2;
                for (int i = 0; i < individualAddressLedStates.Count; i++)
                {
                    Encoding encoding = Encoding.GetEncoding("437");
                    string s;
                    // The middle LED gets its own glyph only while the centre LED is lit.
                    if (i != num || !centreLedState)
                    {
                        s = individualAddressLedStates[i] ? encoding.GetString(new byte[] { 219 }) : encoding.GetString(new byte[] { 176 });
                    }
                    else
                    {
                        s = encoding.GetString(new byte[] { 223 });
                    }

                    stringBuilder.Append(s);
                }

                return stringBuilder.ToString();
            })();
        }
    }
}
