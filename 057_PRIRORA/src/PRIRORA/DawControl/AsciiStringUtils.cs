/*
 * Helpers for byte buffers that hold ASCII text ending at the first zero byte or at the buffer
 * end: they test or replace bytes outside the printable range, turn the bytes before the zero into
 * a string, and map a raw MCU MIDI display byte to a character.
 */
using System.Text;

namespace PRIRORA.DawControl
{
	public static class AsciiStringUtils
	{
		public static void ReplaceNonChars(byte[] bytes, byte replacementChar, out bool foundNonChars)
		{
			var length = bytes.Length;
			foundNonChars = false;
			for (var i = 0; i < length; i++)
			{
				var b = bytes[i];
				if (b == 0)
				{
					// 0 indicates end of string
					break;
				}

				if (IsChar(b))
				{
					continue;
				}

				bytes[i] = replacementChar;
				foundNonChars = true;
			}
		}

		public static bool IsChars(byte[] bytes)
		{
			var length = bytes.Length;
			for (var i = 0; i < length; i++)
			{
				var b = bytes[i];
				if (b == 0)
				{
					// 0 indicates end of string
					break;
				}

				if (!IsChar(b))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Only space 0x20 through tilde 0x7E count; tab, newline and any byte above 0x7E are
		/// replaced by ReplaceNonChars.
		/// </summary>
		public static bool IsChar(byte b) { return b >= 0x20 && b <= 0x7e; }

        public static string ByteArrayToString(byte[] bytes)
		{
			var length = bytes.Length;
			var i = 0;
			for (; i < length; i++)
			{
				if (bytes[i] == 0)
				{
					break;
				}
			}

			// Only the portion of the byte array up to the null character is converted
			var s = Encoding.ASCII.GetString(bytes, 0, i);
			return s;
		}

		public static char TranslateMcuMidiByteToAscii(byte rawMidiByte, out bool trailingDot)
		{
			// Bytes above 0x3F lose 0x40 and set trailingDot; for example, 0x45 becomes 0x05,
			// which then maps to 'E'.
			if (rawMidiByte > 0x3f)
			{
				rawMidiByte -= 0x40;
				trailingDot = true;
			}
			else
			{
				trailingDot = false;
			}

			char c;
			if (rawMidiByte < 0x20)
			{
				c = (char)(rawMidiByte + 0x40);
			}
			else
			{
				c = (char)rawMidiByte;
			}

			return c;
		}
	}
}
