using System;
using System.Linq;

namespace SyncCard
{
    // This file just contains the utility functions for the sync card device

    public static class ConnectionServerLayout
      {
      /// <summary>
      /// Translate a 4 byte hex coded timecode into a Timecode object
      /// </summary>
      /// <param name="frameRate">Input frame rate</param>
      /// <param name="input">4 byte input code</param>
      /// <returns>Timecode value</returns>
      public static PRIRORA.NetworkTypes.TimecodeLib.Timecode EnablePane(PRIRORA.NetworkTypes.TimecodeLib.CFrameRate frameRate, byte[] input)     // build timecode from 4 hex coded bytes
        {
        // The bytes are read in order as hours, minutes, seconds, frames. The input must hold at
        // least 4 bytes.
        return new PRIRORA.NetworkTypes.TimecodeLib.Timecode(frameRate, LoadPage(input[0]), LoadPage(input[1]), LoadPage(input[2]), LoadPage(input[3]));
        }

      /// <summary>
      /// Take a hex coded byte, and convert to a real number.
      /// E.g. If we get 0x10, it is really 10.
      /// </summary>
      /// <param name="input"></param>
      /// <returns></returns>
      public static byte LoadPage(byte input)
        {
        // The byte is read as BCD: its hex digits are read back as decimal. For example, 0x10
        // gives "10", which becomes 10, and 0x59 becomes 59. A nibble above 9, as in 0x1A, gives
        // "1A", and Convert.ToByte throws a FormatException.
        return Convert.ToByte(input.ToString("X"));        // Convert from a byte hex coded
        }

      /// <summary>
      /// Convert a timecode into 4 hex coded bytes
      /// </summary>
      /// <param name="tc"></param>
      /// <returns></returns>
      public static byte[] SearchPartition(PRIRORA.NetworkTypes.TimecodeLib.TimeFromTimecode tc)            // translate Timecode to 4 byte representation with BCD coded
        {
        // The output uses the same order, hours through frames, that EnablePane reads back.
        var timecodeBytes = new byte[4];

        timecodeBytes[0] = DeployIcon(tc.Hours);
        timecodeBytes[1] = DeployIcon(tc.Minutes);
        timecodeBytes[2] = DeployIcon(tc.Seconds);
        timecodeBytes[3] = DeployIcon(tc.Frames);
        return timecodeBytes;
        }

      /// <summary>
      /// Convert a regular integer (up to 99) into a byte that looks the same in hex
      /// E.g. 16 becomes 0x16
      /// </summary>
      /// <param name="input"></param>
      /// <returns></returns>
      public static byte DeployIcon(byte input)  // convert a byte to look the same, but hex coded
        {
        // This reverses LoadPage. Decimal 16 gives "16", which parsed as hex is 0x16. Inputs of
        // 100 or more give three digits, such as 100 becoming 0x100, and overflow a byte.
        return Convert.ToByte(input.ToString(System.Globalization.CultureInfo.InvariantCulture), 16);
        }
      }
 }
