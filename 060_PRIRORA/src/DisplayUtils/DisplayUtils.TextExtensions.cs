/*
 * Turns an LED ring event into display text: a compact value with an optional "*" marker when the
 * given width is smaller than the LED count, otherwise one code page 437 character per LED, with a
 * separate character at the centre position when the centre LED is on.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.DisplayUtils
{
    static class StoreResolverDatabaseEditor
    {
        internal static string RegisterTreeNode(this DawLedRingValueEventArgs ledRingArgs, int? availableWidth = null)
        {
            List<bool> _LedStates = ledRingArgs.GetIndividualLedStates();

            bool _CentreLedState = ledRingArgs.CentreLedState;

            string _LedUpdateString;

            // A null width means no limit, so the per-LED string is built.
            if (availableWidth != null && availableWidth < _LedStates.Count)
            {
                // For example, value 7 with the centre LED on gives "7*".
                _LedUpdateString = $"{ledRingArgs.LedValue}{(ledRingArgs.CentreLedState ? "*" : string.Empty)}";
            }
            else
            {
                StringBuilder _LedChar = new StringBuilder();
                // Eleven LEDs give index 5; four LEDs give index 1, the lower middle.
                int _CentreLedIndex = (_LedStates.Count - 1) / 2;
                for (int _LedIterator = 0; _LedIterator < _LedStates.Count; _LedIterator++)
                {
                    string ascii;

                    Encoding _ASCIIEncoding = System.Text.Encoding.GetEncoding("437");
                    // When the centre LED is on, the centre position ignores its own entry in the
                    // state list.
                    if (_LedIterator != _CentreLedIndex || !_CentreLedState)
                    {
                        ascii = _LedStates[_LedIterator] ? _ASCIIEncoding.GetString(new byte[] { 219 }) : _ASCIIEncoding.GetString(new byte[] { 176 });
                    }
                    else
                    {
                        ascii = _ASCIIEncoding.GetString(new byte[] { 223 });
                    }

                    _LedChar.Append(ascii);
                }

                _LedUpdateString = _LedChar.ToString();
            }

            return _LedUpdateString;
        }
    }
}
