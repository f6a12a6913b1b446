#region Using Directives

using System;

#endregion

#pragma warning disable SA1602 // Enumeration items must be documented
#pragma warning disable RS0016 // Add public types and members to the declared API.

namespace PRIRORA.DawControl
{
    public class HuiTimecodeStringGenerator
    {
        #region Fields

        /// <summary>
        /// Offset of the timecode digits in the system-exclusive message
        /// </summary>
        private const byte AsciiDigitOffset = 6;

        /// <summary>
        /// Array for the raw timecode digit values
        /// </summary>
        private readonly byte[] timecodeDigitData;

        /// <summary>
        /// Number of timecode digits coded in each message
        /// </summary>
        private const int TimecodeDigits = 10;

        /// <summary>
        /// Number of digits in the display
        /// </summary>
        private const int DisplayDigits = 10;

        /// <summary>
        /// Whether the display is Bars:Beats
        /// </summary>
        private bool isBarBeats;

        #endregion Fields

        #region Dynamic structures

        public HuiTimecodeStringGenerator()
        {
            this.timecodeDigitData = new byte[DisplayDigits];
        }

        #endregion Dynamic structures

        /// <summary>
        /// Gets a value indicating whether the current timecode display is Bars:Beats
        /// </summary>
        /// <value>
        /// True if the display is Bars:Beats
        /// </value>
        public bool IsBarBeatsMode => this.isBarBeats;

        /// <summary>
        /// Sets whether the current display is Bars:Beats
        /// </summary>
        /// <param name="isBarBeats">
        /// <c>true</c> if the display is Bars:Beats
        /// </param>
        public void SetBarBeatsMode(bool isBarBeats)
        {
            this.isBarBeats = isBarBeats;
        }

        public static byte[] GetHuiSysExDataPayload(byte[] data)
        {
            if (data.Length >= AsciiDigitOffset)
            {
                byte[] huiData = new byte[data.Length - AsciiDigitOffset];
                Array.Copy(data, AsciiDigitOffset, huiData, 0, huiData.Length);
                return huiData;
            }

            return Array.Empty<byte>();
        }

        /// <summary>
        /// Update the current timecode string based on data from the system-exclusive HUI Timecode message
        /// </summary>
        /// <param name="sysExData">The system-exclusive message to read the timecode data from
        /// </param>
        public void UpdateTimecodeStringFromSysExData(byte[] sysExData)
        {
            int dataIndex = 9;

            for (int msgDataIndex = 6; msgDataIndex < sysExData.Length; msgDataIndex++)
            {
                if (dataIndex >= 0)
                {
                    this.timecodeDigitData[dataIndex--] = sysExData[msgDataIndex];
                }
            }
        }

        public string GetCurrentTimecodeString()
        {
            return GenerateTimecodeString(
                this.timecodeDigitData,
                this.isBarBeats);
        }

        /// <summary>
        /// Gets the timecode string from the latest values cached from the receipt of HUI System-exclusive timecode
        /// values.
        /// </summary>
        /// <param name="timecodeDigitData">The timecode data.</param>
        /// <param name="isBarBeatsMode">Whether the display is Bars:Beats mode</param>
        /// <returns>Timecode string.</returns>
        private static string GenerateTimecodeString(byte[] timecodeDigitData, bool isBarBeatsMode)
        {
            char[] data = new char[DisplayDigits];

            for (int i = 0; i < DisplayDigits; i++)
            {
                data[i] = ' ';
            }

            int displayIndex = 9;

            for (int dataIndex = 9; dataIndex >= 0; dataIndex--)
            {
                if (timecodeDigitData[dataIndex] == 48)
                {
                    if (isBarBeatsMode)
                    {
                        data[displayIndex--] = '|';
                    }
                    else
                    {
                        data[displayIndex--] = ':';
                    }

                    if (displayIndex == -1)
                    {
                        break;
                    }

                    data[displayIndex--] = ' ';

                    if (displayIndex == -1)
                    {
                        break;
                    }
                }
                else if (AsciiStringUtils.IsChar(timecodeDigitData[dataIndex]))
                {
                    data[displayIndex--] = Convert.ToChar(timecodeDigitData[dataIndex]);

                    if (displayIndex == -1)
                    {
                        break;
                    }
                }
                else
                {
                    if ((timecodeDigitData[dataIndex] & 0x10) != 0)
                    {
                        if (isBarBeatsMode)
                        {
                            data[displayIndex--] = '|';
                        }
                        else
                        {
                            data[displayIndex--] = ':';
                        }

                        if (displayIndex == -1)
                        {
                            break;
                        }
                    }

                    // Strip off the top nibble and add 48 as that is the decimal value for the number "0"
                    data[displayIndex--] = Convert.ToChar((timecodeDigitData[dataIndex] & 0x0F) + 48);

                    if (displayIndex == -1)
                    {
                        break;
                    }
                }
            }

            return new string(data);
        }
    }
}
