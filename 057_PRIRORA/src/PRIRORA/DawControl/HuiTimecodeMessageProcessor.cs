/*
 * Turns HUI timecode SysEx into an 11-character display string. UpdateTimecodeStringFromSysExData
 * copies up to eight payload bytes into a buffer that persists between messages and starts as
 * zeros. SetFormatLedState records which format LEDs are lit, and GetCurrentTimecodeString renders
 * the buffer with a separator chosen from the lit format.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.MidiUtilsLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DawControl
{
    public class HuiTimecodeMessageProcessor
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "HuiTimecodeMessageProcessor", SourceLevels.Information );

        public enum Format
        {
            Smpte,
            BarBeats,
            FeetFrames,
            SamplesHourMinSec
        }

        private const byte TimeCodeSize = 6;
        /// <summary>
        /// Stored in reverse: SysEx byte 6 lands at index 7 and is rendered in the rightmost
        /// column. A shorter payload overwrites only the top indexes and leaves older bytes below
        /// them.
        /// </summary>
        private readonly byte[] timecodeReceived;

        private const int TimecodeStringLen = 11;
        private const int TimecodeBits = 8;

        /// <summary>
        /// SamplesHourMinSec has no entry, so SetFormatLedState ignores it, and it is chosen only
        /// when none of these LEDs is lit. Otherwise Smpte wins over BarBeats, which wins over
        /// FeetFrames.
        /// </summary>
        private readonly Dictionary<Format, bool> displayFormatsLedStates = new Dictionary<Format, bool>
        {
            { Format.BarBeats, false },
            { Format.Smpte, false },
            { Format.FeetFrames, false }
        };

        public HuiTimecodeMessageProcessor()
        {
            timecodeReceived = new byte[TimecodeBits];
        }

        public void SetFormatLedState( Format format, bool ledState )
        {
            if ( displayFormatsLedStates.ContainsKey( format ) ) displayFormatsLedStates[ format ] = ledState;
        }

        private Format GetActiveFormat()
        {
            if ( displayFormatsLedStates[ Format.Smpte ] ) return Format.Smpte;
            if ( displayFormatsLedStates[ Format.BarBeats ] ) return Format.BarBeats;
            return displayFormatsLedStates[ Format.FeetFrames ] ? Format.FeetFrames : Format.SamplesHourMinSec;
        }

        public static byte[] GetHuiSysExDataPayload( byte[] data ) => data.Length >= 6 ? data.Skip( 6 ).ToArray() : Array.Empty<byte>();

        public void UpdateTimecodeStringFromSysExData( byte[] sysExData )
        {
            var bitsIndex = TimecodeBits - 1;
            for ( var i = TimeCodeSize; i < sysExData.Length; i++ )
            {
                // Bytes past the eighth are not stored, and each of them logs an error.
                if ( bitsIndex >= 0 )
                    timecodeReceived[ bitsIndex-- ] = sysExData[ i ];
                else
                    traceSource.TraceEvent( TraceEventType.Error, $"UpdateTimecodeStringFromSysExData: incorrect timecode data length {sysExData.Length}" );
            }
        }

        public string GetCurrentTimecodeString() => CreateTimecodeString( timecodeReceived );

        private string CreateTimecodeString( byte[] timecode )
        {
            //     "   123|14|801   " Bars:Beats
            //     "   00:00:00 13  " SMPTE
            //     "    86313000p   " Samples
            // where p is the pseudo AM/PM indicator
            var timecodeChars = new char[ TimecodeStringLen ];
            char separator;
            switch ( GetActiveFormat() )
            {
                case Format.SamplesHourMinSec:
                    separator = '.';
                    break;
                case Format.BarBeats:
                case Format.FeetFrames:
                    separator = '|';
                    break;
                default:
                    separator = ':';
                    break;
            }

            for ( var index = 0; index < TimecodeStringLen; index++ ) timecodeChars[ index ] = ' ';

            // j moves from the last column, 10, leftward, and columns never reached keep their
            // spaces.
            var j = 10;
            for ( var i = TimecodeBits - 1; i >= 0; i-- )
                if ( timecode[ i ] == 48 )
                {
                    // A byte equal to 48 writes the separator and then a blank to its left.
                    timecodeChars[ j-- ] = separator;
                    // One byte can fill two columns, so eight bytes may need 16; the j == -1
                    // checks stop once all 11 columns are filled.
                    if ( j == -1 ) break;
                    timecodeChars[ j-- ] = ' ';
                    if ( j == -1 ) break;
                }
                else if ( AsciiStringUtils.IsChar( timecode[ i ] ) )
                {
                    timecodeChars[ j-- ] = Convert.ToChar( timecode[ i ] );
                    if ( j == -1 ) break;
                }
                else
                {
                    // Here the low nibble plus 48 gives the digit, and bit 0x10 first puts a
                    // separator to its right. For example, 0x13 with Smpte active writes ':' then
                    // '3', which reads "3:".
                    if ( ( timecode[ i ] & 0x10 ) != 0 )
                    {
                        timecodeChars[ j-- ] = separator;
                        if ( j == -1 ) break;
                    }

                    timecodeChars[ j-- ] = Convert.ToChar( ( timecode[ i ] & 0xf ) + 48 );
                    if ( j == -1 ) break;
                }

            return new string( timecodeChars );
        }
    }
}
