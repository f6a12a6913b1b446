/*
 * Formats bytes as a hex dump: each line has an eight-digit hex offset, the bytes in hex with an
 * extra gap after every eight, and then a character column. The uint overload reinterprets the
 * array as bytes and reuses the byte formatter, and TestStream reports whether every element is
 * zero.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public class HexDump
    {
        public HexDump() { }

        public static string Dump(byte[] data, int bytesPerLine = 16, int? length = null)
        {
            if (data == null)
            {
                return "<null>";
            }

            var num = data.Length;

            // length can only shorten the dump; values above data.Length are clamped to it.
            if (length != null)
            {
                num = length.Value;
                if (num > data.Length)
                {
                    num = data.Length;
                }
            }

            var digits = "0123456789ABCDEF".ToCharArray();

            var dataOffsetsFieldIndex = 11;
            // With 16 bytes per line this is 11 + 48 + 1 + 2 = 62, the column where the characters
            // begin.
            var dataFieldLength = dataOffsetsFieldIndex + bytesPerLine * 3 + (bytesPerLine - 1) / 8 + 2;
            var charsPerLine = dataFieldLength + bytesPerLine + Environment.NewLine.Length;
            // One reusable line buffer filled with spaces and the newline; columns 8 to 10 and the
            // separators between hex pairs are never overwritten.
            var chars = (new string(' ', charsPerLine - Environment.NewLine.Length) + Environment.NewLine).ToCharArray();

            var numLines = (num + bytesPerLine - 1) / bytesPerLine;
            var result = new System.Text.StringBuilder(numLines * charsPerLine);

            for (var i = 0; i < num; i += bytesPerLine)
            {
                chars[0] = digits[(i >> 28) & 15];
                chars[1] = digits[(i >> 24) & 15];
                chars[2] = digits[(i >> 20) & 15];
                chars[3] = digits[(i >> 16) & 15];
                chars[4] = digits[(i >> 12) & 15];
                chars[5] = digits[(i >> 8) & 15];
                chars[6] = digits[(i >> 4) & 15];
                chars[7] = digits[i & 15];

                var charPos = dataOffsetsFieldIndex;
                var asciiCharPos = dataFieldLength;
                for (var j = 0; j < bytesPerLine; ++j)
                {
                    if (j > 0 && (j & 7) == 0)
                    {
                        ++charPos;
                    }

                    // Past the end of data the slot is blanked, since the buffer still holds the
                    // previous line's bytes.
                    if (i + j >= num)
                    {
                        chars[charPos] = ' ';
                        chars[charPos + 1] = ' ';
                        chars[asciiCharPos] = ' ';
                    }
                    else
                    {
                        var ptrByte = data[i + j];
                        chars[charPos] = digits[(ptrByte >> 4) & 15];
                        chars[charPos + 1] = digits[ptrByte & 15];
                        // Control bytes below 32 print as character 183; all other bytes print as
                        // the char with the same code.
                        chars[asciiCharPos] = (char)((ptrByte < 32) ? (byte)183 : ptrByte);
                    }
                    charPos += 3;
                    ++asciiCharPos;
                }
                result.Append(chars);
            }

            return result.ToString();
        }

        public static string Dump(uint[] data, int bytesPerLine = 16, int? length = null)
        {
            // Bytes come out in the machine's byte order, and length counts bytes, not uints; data
            // must not be null because its Length is read without a check.
            var buffer = new byte[data.Length * sizeof(uint)];
            Buffer.BlockCopy(data, 0, buffer, 0, buffer.Length);
            return Dump(buffer, bytesPerLine, length);
        }

        public static bool TestStream(uint[] data)
        {
            foreach (var value in data)
            {
                if (value != 0)
                {
                    return false;
                }
            }
            // An empty array also returns true.
            return true;
        }
    }
}
