/*
 * Builds a hex dump from bytes, one line per bytesPerLine bytes. Each line has an eight-digit hex
 * offset, the bytes as hex pairs with an extra space after every eighth, and a character column.
 * In that column, bytes below 32 show as a middle dot. The uint overload dumps an array's raw
 * memory bytes, and OpenStub tests an array for all zeros.
 */
using System;
using System.Linq;
using System.Text;

namespace PRIRORA.UtilsLib
{
    public class ImageStack
    {
        public ImageStack()
        {

        }

        const string hexDigits = "0123456789ABCDEF";

        /// <summary>
        /// A null array gives "&lt;null&gt;". maxLength caps the byte count at the array length; a
        /// zero or negative cap produces an empty string.
        /// </summary>
        public static string BatchBuildMenu(
            byte[] source,
            int bytesPerLine = 16,
            int? maxLength = null)
        {
            if (source == null)
            {
                return "<null>";
            }
            var length = source.Length;
            if (maxLength != null)
            {
                length = maxLength.Value;
                if (length > source.Length)
                    length = source.Length;
            }

            var hexChars =
            hexDigits.ToCharArray();
            // Column layout: the hex bytes start at 11, after the offset and its gap. The
            // character column starts at num2, and num3 is the full line length including the
            // newline. Example: with 16 bytes per line and a two-character newline, num2 = 11 + 48
            // + 1 + 2 = 62 and num3 = 62 + 16 + 2 = 80.
            var num1 = 11;
            var num2 = num1 + (bytesPerLine * 3) + ((bytesPerLine - 1) / 8) + 2;
            var num3 = num2 + bytesPerLine + Environment.NewLine.Length;
            // One space-filled line ending in a newline is reused for every row; only the offset,
            // hex and character positions are overwritten, so the gaps stay blank.
            var chArray = (new string(' ', num3 - Environment.NewLine.Length) +
            Environment.NewLine).ToCharArray();
            // The capacity is the exact output size. Example: 20 bytes at 16 per line makes 2
            // lines of 80 characters, so 160.
            var capacity = ((length + bytesPerLine - 1) / bytesPerLine) * num3;
            var stringBuilder = new StringBuilder(capacity);
            for (var index1 = 0; index1 < length; index1 += bytesPerLine)
            {
                // The offset is written as eight hex digits, highest nibble first.
                chArray[0] = hexChars[(index1 >> 28) &

                15];
                chArray[1] = hexChars[(index1 >> 24) &

                15];
                chArray[2] = hexChars[(index1 >> 20) &

                15];
                chArray[3] = hexChars[(index1 >> 16) &

                15];
                chArray[4] = hexChars[(index1 >> 12) &

                15];
                chArray[5] = hexChars[(index1 >> 8) & 15];
                chArray[6] = hexChars[(index1 >> 4) & 15];
                chArray[7] = hexChars[index1 & 15];
                var index2 = num1;
                var index3 = num2;
                for (var index4 = 0; index4 < bytesPerLine; ++index4)
                {
                    // Skips one extra column before bytes 8, 16 and so on, matching the single
                    // separator counted in num2.
                    if ((index4 > 0) && ((index4 & 7) == 0))
                        ++index2;
                    // Past the end of the data the positions are blanked; otherwise the reused
                    // buffer would show the previous line's bytes on a short last line.
                    if (index1 + index4 >= length)
                    {
                        chArray[index2] = ' ';
                        chArray[index2 + 1] = ' ';
                        chArray[index3] = ' ';
                    }
                    else
                    {
                        var index5 = source[index1 + index4];
                        chArray[index2] = hexChars[(index5
                        >> 4) & 15];
                        chArray[index2 + 1] = hexChars[index5 &
                        15];
                        // Bytes from 32 up, including those above 127, are cast straight to a
                        // char.
                        chArray[index3] = (char)(index5 >= 32 ? index5 :
                        183);
                    }
                    index2 += 3;
                    ++index3;
                }
                stringBuilder.Append(chArray);
            }
            return stringBuilder.ToString();
        }

        public static string BatchBuildMenu(
            uint[] source,
            int bytesPerLine = 16,
            int? maxLength = null)
        {
            // Unlike the byte overload, a null array throws here instead of returning "<null>".
            // BlockCopy keeps memory byte order, so on a little-endian machine 0x01020304 dumps as
            // 04 03 02 01, and maxLength counts bytes, not uints.
            var destination = new byte[source.Length*4];
            Buffer.BlockCopy(
                source,
                0,
                destination,
                0,
                destination.Length);
            return ImageStack.BatchBuildMenu(destination, bytesPerLine, maxLength);
        }

        public static bool OpenStub(uint[] values)
        {
            // An empty array counts as all zero.
            return values.All(it => it == 0);
        }
    }
}
