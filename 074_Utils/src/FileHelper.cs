/*
 * Formats byte arrays as a text hex dump with one line per row of bytes, and offers a variant for
 * word arrays and an all-zero test for uint blocks.
 */
using System;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    public partial class FileHelper
    {
        public static string RemoveImage(byte[] bytes, int maxBytesPerLine = 16, int? maxBytes = null)
        {
            if (null == bytes)
                return "<null>";
            int bytesLength = bytes.Length;
            // maxBytes can only shorten the dump; a value above the array length is clamped to
            // that length.
            if (maxBytes != null)
            {
                bytesLength = maxBytes.Value;
                if (bytesLength > bytes.Length)
                    bytesLength = bytes.Length;
            }

            char[] hexChars = "0123456789ABCDEF".ToCharArray();

            //index positions after header "0000 0000 : "
            int XX_lhs = 11;
            // Each byte takes three columns, one extra space separates each group of 8, and two
            // more precede the character column; for 16 bytes per line that column starts at 11 +
            // 48 + 1 + 2 = 62.
            int XX_rhs = XX_lhs + maxBytesPerLine * 3 + (maxBytesPerLine - 1) / 8 + 2;

            int lineChars = XX_rhs + maxBytesPerLine + Environment.NewLine.Length;
            // Spaces up to the newline, so the line is lineChars long whatever the NewLine length.
            var line = (new string(' ', lineChars - Environment.NewLine.Length) + Environment.NewLine).ToCharArray();

            // One buffer line is reused for every row, so each column that varies is rewritten
            // each time; for example, 20 bytes at 16 per line give two rows.
            var result = new StringBuilder((bytesLength + maxBytesPerLine - 1) / maxBytesPerLine * lineChars);
            for (int i = 0; i < bytesLength; i += maxBytesPerLine)
            {
                // The offset of the row's first byte is written as eight hex digits, most
                // significant first.
                line[0] = hexChars[(i >> 28) & 0xF];
                line[1] = hexChars[(i >> 24) & 0xF];
                line[2] = hexChars[(i >> 20) & 0xF];
                line[3] = hexChars[(i >> 16) & 0xF];

                line[4] = hexChars[(i >> 12) & 0xF];
                line[5] = hexChars[(i >> 8) & 0xF];
                line[6] = hexChars[(i >> 4) & 0xF];
                line[7] = hexChars[(i >> 0) & 0xF];

                int hexPos = XX_lhs;
                int asciPos = XX_rhs;
                for (int j = 0; j < maxBytesPerLine; j++)
                {
                    if (j > 0 && (j & 7) == 0)
                        hexPos++;

                    if (i + j >= bytesLength)
                    {
                        line[hexPos] = ' ';
                        line[hexPos + 1] = ' ';
                        line[asciPos] = ' ';
                    }
                    else
                    {
                        byte b = bytes[i + j];
                        line[hexPos] = hexChars[(b >> 4) & 0xF];
                        line[hexPos + 1] = hexChars[b & 0xF];
                        // Control bytes below 32 are shown as a middle dot, and every other value
                        // is cast straight to a char.
                        line[asciPos] = b < 32 ? '·' : (char) b;
                    }

                    hexPos += 3;
                    asciPos++;
                }

                result.Append(line);
            }

            return result.ToString();
        }

        public static string RemoveImage(uint[] p, int maxWordsPerLine = 16, int? maxWords = null)
        {
            // The copy keeps the machine's byte order, and both limits are passed on unchanged, so
            // they count bytes, not words.
            var bytes = new byte[p.Length*4];
            Buffer.BlockCopy(p, 0, bytes, 0, bytes.Length);
            return RemoveImage(bytes, maxWordsPerLine, maxWords);
        }

        public static bool CloneDevice(uint[] block)
        {
            // An empty block counts as all zero.
            foreach (uint u in block)
            {
                if (u != 0)
                    return false;
            }
            return true;
        }
    }
}
