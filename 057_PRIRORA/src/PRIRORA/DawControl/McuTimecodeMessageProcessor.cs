/*
 * Turns Mackie-style timecode updates into a display string and raises TimecodeMessageUpdated each
 * time it is rebuilt. Characters arrive one at a time through controllers 0x40–0x49 or in bulk
 * from a SysEx payload, and both paths write into an 11-slot byte buffer whose index 0 is the
 * rightmost position. Each rebuild fills a 16-character buffer from right to left, translating
 * every byte and adding the current separator beside any byte flagged as non-digit, then passes
 * the result to a formatter chosen by the DAW type. The SMPTE and bar/beat LED messages set the
 * display mode, which picks the separator and the formatting, and a change of mode also triggers a
 * rebuild.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.DawControl;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.DawControl
{
    public class McuTimecodeMessageProcessor
    {
        /// <summary>
        /// NumberOfDigits and DisplayCharacterLength hold the same sizes as the literal 11 and 16
        /// used by the arrays and loops below, so a change to one must be matched in the other.
        /// </summary>
        private const int NumberOfDigits = 0x0B;
        private const int DisplayCharacterLength = 0x10;
        private const int BarBeatsMinChannelNameSysexByte = 0x40;
        private const int BarBeatsMaxChannelNameSysexByte = 0x49;
        private const int DigitIndex = 0x00;
        private const int FirstDotColonIndex = 0x01;
        private const int SmpteOnesDigitIndex = 2;
        /// <summary>
        /// The mode is derived only from the two LED flags in UpdateMode; TimeCode is the result
        /// when neither LED is lit.
        /// </summary>
        private enum DisplayMode
        {
            /// <summary>
            /// Displaying SMPTE (Society of Motion Picture and Television Engineers) timecode
            /// </summary>
            Smpte,
            /// <summary>
            /// Displaying bars and beats
            /// </summary>
            BarBeats,
            TimeCode,
        }
        /// <summary>
        /// Starts at Smpte, the enum default, so the first LED update that also yields Smpte does
        /// not rebuild the string.
        /// </summary>
        private DisplayMode _displayMode;
        private readonly DawType _dawType;
        /// <summary>
        /// Index 0 and 1 are the bar/beat separator choices and index 2 is the SMPTE separator;
        /// FormatAudioDeskTimecode also treats any of the three as a sign that the characters are
        /// already formatted.
        /// </summary>
        private static readonly List<char> Delimiters = new List<char> {
            '.',
            '/',
            ':',
        };
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("McuTimecodeMessageProcessor", SourceLevels.Information);
        /// <summary>
        /// Index 0 is the rightmost character on the display; controller messages fill slots 0–9
        /// and the SysEx path fills from slot 10 downwards.
        /// </summary>
        private readonly byte[] _digits = new byte[11];
        private readonly char[] _displayCharacters = new char[16];
        private readonly char _smpteSeparator;
        private readonly char _barBeatsSeparator;
        private bool _smpteModeEnabled;
        private bool _barBeatsModeEnabled;

        public event EventHandler TimecodeMessageUpdated;

        /// <summary>
        /// Null until the first rebuild; afterwards it is left-padded to at least 16 characters,
        /// and it can be longer when a formatter adds characters.
        /// </summary>
        public string FullTimecodeString { get; private set; }
        public bool IsBarBeatsMode { get { return _displayMode == DisplayMode.BarBeats; } }
        private char NonDigitSeparator { get { return IsBarBeatsMode ? _barBeatsSeparator : _smpteSeparator; } }

        /// <summary>
        /// Create a new instance
        /// </summary>
        public McuTimecodeMessageProcessor(DawType dawType)
        {
            _dawType = dawType;
            // The bar/beat separator is '.' when the _dawType condition holds and '/' otherwise,
            // while SMPTE always uses ':'.
            _barBeatsSeparator = _dawType == DawType.None || _dawType == DawType.None || _dawType == DawType.None ? Delimiters[0] : Delimiters[1];
            _smpteSeparator = Delimiters[2];
            for (int i = 0; i < NumberOfDigits; ++i)
            {
                // Every digit slot starts at 32 rather than zero, so a rebuild before any timecode
                // data still translates defined bytes.
                _digits[i] = 32;

            }
        }

        /// <summary>
        /// Values that are not LedDawControlValue are ignored, and the flag is recomputed even when
        /// the LED state has not changed.
        /// </summary>
        public void ProcessSmpteNoteOnLedData(DawControlValue value)
        {
            LedDawControlValue ledValue = value as LedDawControlValue;
            if (ledValue != null)
            {
                _smpteModeEnabled = ledValue.Value == LedDawControlValue.LedState.LedOn;
                UpdateMode();
            }
        }

        public void ProcessBarBeatNoteOnLedData(DawControlValue value)
        {
            LedDawControlValue ledValue = value as LedDawControlValue;
            if (ledValue != null)
            {
                _barBeatsModeEnabled = ledValue.Value == LedDawControlValue.LedState.LedOn;
                UpdateMode();
            }
        }
        /// <summary>
        /// Both LEDs lit falls through to the Smpte default, so bar/beats only wins when the SMPTE
        /// LED is off.
        /// </summary>
        private void UpdateMode()
        {
            DisplayMode newMode = DisplayMode.Smpte;
            if (_barBeatsModeEnabled && !_smpteModeEnabled)
            {
                newMode = DisplayMode.BarBeats;
            }
            else if (!_barBeatsModeEnabled && _smpteModeEnabled)
            {
                newMode = DisplayMode.Smpte;
            }
            else if (!_barBeatsModeEnabled && !_smpteModeEnabled)
            {
                newMode = DisplayMode.TimeCode;
            }

            // The string is rebuilt only on a real mode change, because the mode alters both the
            // separator and the formatting of characters that are already stored.
            if (newMode != _displayMode)
            {
                Logger.TraceEvent(TraceEventType.Verbose, string.Format("SetDisplayMode called with {0}", newMode));
                _displayMode = newMode;
                UpdateTimecodeStringFromByteArray();
            }
        }

        /// <summary>
        /// Stores a single timecode character received on controllers 0x40 to 0x49.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="midiValue"></param>
        public void ProcessSingleCharFromControllerMessage(int controller, int midiValue)
        {
            // Controller 0x40 maps to slot 0 and 0x49 to slot 9 through the low nibble, so the
            // SysEx path is the only one that can fill slot 10.
            if (controller >= 0x40 && controller <= 73)
            {
                int index = controller & 0xF;
                AccumulateCharacter(index, (byte)midiValue);
            }
        }

        /// <summary>
        /// Stores the timecode characters carried by a Mackie MCU SysEx message, last digit first.
        /// </summary>
        /// <param name="data"></param>
        public void ProcessMultipleCharsFromSysExMessage(byte[] data)
        {
            byte[] stringDigits = global::DawControl.McuUtilities.GetPayload(data);
            if (stringDigits.Length != 0)
            {
                // The first payload byte is skipped; payload byte 1 goes to slot 10, byte 2 to
                // slot 9 and so on, and the loop stops once the payload ends or slot 0 has been
                // written, so extra bytes are dropped and a short payload leaves the lower slots
                // unchanged.
                for (int i = 10, j = 1; (j < stringDigits.Length) && (i >= 0 ); ++j)
                {
                    _digits[i--] = stringDigits[j];
                }

                UpdateTimecodeStringFromByteArray();
            }
        }

        private void UpdateTimecodeStringFromByteArray()
        {
            // Clearing is needed because a rebuild writes only as many positions as the digits and
            // separators require, and stale characters would otherwise remain on the left.
            ClearDisplay();
            int displayIndex = 15;
            for (int i = 0; i < 11; i++)
            {
                char decadentGlyph;
                bool isNonDigit;
                decadentGlyph = AsciiStringUtils.TranslateMcuMidiByteToAscii(_digits[i], out isNonDigit);
                // A flagged byte places the separator first at the higher index, so the separator
                // appears to the right of its glyph; for example, a flagged slot 0 puts the
                // separator at position 15 and its glyph at 14.
                if (displayIndex > 0 & isNonDigit)
                {
                    _displayCharacters[displayIndex--] = NonDigitSeparator;
                }

                // Position 0 is never written, so at most 15 characters fit; each digit that does
                // not fit logs an error instead of being stored.
                if (displayIndex > 0)
                {
                    _displayCharacters[displayIndex--] = decadentGlyph;
                }
                else
                {
                    Logger.TraceEvent(TraceEventType.Error, "UpdateTimecodeStringFromByteArray: Failed to build a complete time position string. Bad time position data.");
                }
            }

            FullTimecodeString = FormatTimecode(_displayCharacters);
            OnTimecodeMessageUpdated();
        }

        /// <summary>
        /// The first branch whose _dawType test matches picks the formatter, and any other type
        /// gets just the trimmed characters; PadLeft keeps the result right-aligned in 16 columns.
        /// </summary>
        private string FormatTimecode(char[] vector)
        {
            string newTime;
            if (_dawType == DawType.None)
            {
                newTime = FormatBtxStationTimecode(vector);
            }
            else if (_dawType == DawType.None)
            {
                newTime = FormatAudioDeskTimecode(vector);
            }
            else if (_dawType == DawType.None)
            {
                newTime = FormatFairlightTimecode(vector);
            }
            else if (_dawType == DawType.None)
            {
                newTime = FormatSynclavierTimecode(vector);
            }
            else
            {
                newTime = new string(vector).Trim();
            }

            return newTime.PadLeft(16);
        }

        /// <summary>
        /// In SMPTE mode all whitespace is removed.
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        private string FormatSynclavierTimecode(char[] vector)
        {
            string newTime = new string(vector).Trim();
            if (_displayMode == DisplayMode.Smpte)
            {
                return System.Text.RegularExpressions.Regex.Replace(newTime, @"\s", "");
            }
            else
            {
                return newTime;
            }
        }

        /// <summary>
        /// In bars and beats mode leading zeros and the last field are dropped, and leading
        /// zeros of a field following a separator are shown as spaces.
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        private string FormatFairlightTimecode(char[] vector)
        {
            string newTime = new string(vector).Trim();
            // Worked example with '/' as the separator: "001/02/03/004" loses its leading zeros to
            // give "1/02/03/004", the last field is cut to give "1/02/03", and the loop then
            // blanks the zeros after each separator to give "1/ 2/ 3".
            if (_displayMode == DisplayMode.BarBeats)
            {
                newTime = newTime.TrimStart('0');
                int periodIndex = newTime.LastIndexOf(_barBeatsSeparator);
                if (periodIndex != -1)
                {
                    newTime = newTime.Substring(0, periodIndex);
                }

                char[] chars = newTime.ToCharArray();
                for (int i = 0; i < chars.Length; i++)
                {
                    if (chars[i] == _barBeatsSeparator)
                    {
                        int nextIndex = i + 1;
                        int nextNextIndex = i + 2;
                        if (nextIndex < chars.Length && chars[nextIndex] == '0')
                        {
                            chars[nextIndex] = ' ';
                        }
                        // This test only passes when the first zero after the separator was
                        // blanked or was already a space, so "/00" becomes "/  " while "/05" keeps
                        // its 5.
                        if (nextNextIndex < chars.Length && chars[nextIndex] == ' ' && chars[nextNextIndex] == '0')
                        {
                            chars[nextNextIndex] = ' ';
                        }
                    }
                }
                return new string(chars);
            }
            else
            {
                return newTime;
            }
        }

        private string FormatBtxStationTimecode(char[] vector)
        {
            string newTime = new string(vector).Trim();
            // In bar/beats mode a space goes before the last three characters, so "12.3.045"
            // becomes "12.3. 045"; shorter strings are left unchanged.
            if (_displayMode == DisplayMode.BarBeats && newTime.Length >= 3)
            {
                newTime = newTime.Insert(newTime.Length - 3, " ");
            }

            return newTime;
        }

        private string FormatAudioDeskTimecode(char[] vector)
        {
            // Check if the MCU display is showing the extended character set. If it is, then
            // pass the string through unmodified.
            for (int j = 0; j < vector.Length; ++j)
            {
                if (Delimiters.Contains(vector[j]))
                {
                    // Found Mackie time code decimal point or colon characters, so don't process.
                    return new string(vector).Trim();
                }
            }

            // Otherwise, we need to insert separators where the Mackie extended mode characters are expected.
            if (_displayMode == DisplayMode.Smpte ||
                _displayMode == DisplayMode.BarBeats)
            {
                // Three extra slots make room for the three separators; slots that stay unwritten
                // keep the '\0' default, which the final Trim removes along with spaces.
                char[] newTimeArray = new char[vector.Length + 3];

                int digitsIndex = vector.Length - 1;
                int mackieIndex = newTimeArray.Length - 1;

                // Separator positions are counted from the end.
                var decimalPointPositionsInChars = new HashSet<int> { digitsIndex - 3, digitsIndex - 5, digitsIndex - 7 };

                while (digitsIndex >= 0)
                {
                    // At position 13 a '0' is skipped rather than copied, so it vanishes and
                    // leaves one slot unused at the front of the new array.
                    if (digitsIndex == (vector.Length - 3))
                    {
                        if (vector[digitsIndex] == '0')
                        {
                            --digitsIndex;
                        }
                    }

                    if (decimalPointPositionsInChars.Contains(digitsIndex))
                    {
                        newTimeArray[mackieIndex] = NonDigitSeparator;
                        --mackieIndex;
                    }

                    // In SMPTE mode this position is shown as a space.
                    if (digitsIndex == (vector.Length - 10) && _displayMode == DisplayMode.Smpte)
                    {
                        newTimeArray[mackieIndex] = ' ';
                    }
                    else
                    {
                        newTimeArray[mackieIndex] = vector[digitsIndex];
                    }

                    --digitsIndex;
                    --mackieIndex;
                }
                return new string(newTimeArray).Trim(new char[] { ' ', (char)0 });
            }
            return new string(vector).Trim();
        }

        /// <summary>
        /// Indexes outside 0–10 are ignored without a rebuild, and every accepted character
        /// rebuilds the whole string and raises the event.
        /// </summary>
        private void AccumulateCharacter(int index, byte code)
        {
            if (index >= 0 && index < 11)
            {
                _digits[index] = code;
                UpdateTimecodeStringFromByteArray();
            }
        }

        private void ClearDisplay()
        {
            for (int i = 0; i < 16; i++)
            {
                _displayCharacters[i] = ' ';
            }
        }

        private void OnTimecodeMessageUpdated()
        {
            // The null-conditional call means a rebuild with no subscribers only updates
            // FullTimecodeString.
            TimecodeMessageUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
