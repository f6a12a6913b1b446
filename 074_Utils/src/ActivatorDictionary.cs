/*
 * Formats byte data as a hex dump with one line per chunk of bytes. Each line shows an eight-digit
 * hex offset, the bytes as two-digit hex pairs with an extra space after every eighth byte, and a
 * text column. The uint[] overload reinterprets the words as raw bytes and forwards to the byte[]
 * overload. CleanEditor separately tests whether a uint array is entirely zero.
 */
using System;
using System.Text;

namespace PRIRORA.UtilsLib {
    public class ActivatorDictionary {
        public ActivatorDictionary() {
        }

        public static string LoadCommand(byte[] data, int bytesPerLine = 16, int? maxLength = null) {
            if(data == null) {
                return "<null>";
            }

            int length = data.Length;
            if(maxLength != null) {
                // maxLength counts bytes and can only shorten the dump; a value larger than the
                // data is clamped to data.Length.
                length = (int)maxLength;
                if(length > data.Length) {
                    length = data.Length;
                }
            }

            char[] hexDigits = "0123456789ABCDEF".ToCharArray();
            // Columns 0-7 hold the offset and 8-10 stay blank, so the hex pairs begin at column
            // 11.
            int hexStart = 11;
            // Each byte takes three columns, plus one gap column per eight bytes, plus two
            // separator spaces; for 16 bytes per line this is 11 + 48 + 1 + 2 = 62.
            int textStart = hexStart + (bytesPerLine * 3) + ((bytesPerLine - 1) / 8) + 2;
            int lineLength = textStart + bytesPerLine + Environment.NewLine.Length;
            // One line buffer is reused for every line, already padded with spaces and ending in a
            // newline, so only the changing columns are overwritten.
            char[] line = (new string(' ', lineLength - Environment.NewLine.Length) + Environment.NewLine).ToCharArray();
            // Capacity is the number of lines, rounded up, times the fixed line length; e.g. 20
            // bytes at 16 per line gives 2 lines.
            var result = new StringBuilder(((length + bytesPerLine - 1) / bytesPerLine) * lineLength);
            for(int offset = 0; offset < length; offset += bytesPerLine) {
                // Writes the offset as eight hex digits, most significant nibble first; offset 32
                // becomes 00000020.
                line[0] = hexDigits[(offset >> 28) & 0xF];
                line[1] = hexDigits[(offset >> 24) & 0xF];
                line[2] = hexDigits[(offset >> 20) & 0xF];
                line[3] = hexDigits[(offset >> 16) & 0xF];
                line[4] = hexDigits[(offset >> 12) & 0xF];
                line[5] = hexDigits[(offset >> 8) & 0xF];
                line[6] = hexDigits[(offset >> 4) & 0xF];
                line[7] = hexDigits[offset & 0xF];

                int hexPos = hexStart;
                int textPos = textStart;
                for(int i = 0; i < bytesPerLine; i++) {
                    // Before bytes 8, 16, and so on, shifts one extra column to leave the gap
                    // after each group of eight.
                    if(i > 0 && (i & 7) == 0) {
                        hexPos++;
                    }

                    // Past the end of the data, the cells are blanked so the reused buffer does
                    // not keep bytes from the previous line.
                    if(offset + i >= length) {
                        line[hexPos] = ' ';
                        line[hexPos + 1] = ' ';
                        line[textPos] = ' ';
                    }
                    else {
                        byte value = data[offset + i];
                        line[hexPos] = hexDigits[(value >> 4) & 0xF];
                        line[hexPos + 1] = hexDigits[value & 0xF];
                        // Control bytes below 32 are shown as character code 183; other values are
                        // cast straight to char.
                        line[textPos] = (char)(value < 32 ? 183 : value);
                    }

                    hexPos += 3;
                    textPos += 1;
                }

                result.Append(line);
            }

            return result.ToString();
        }

        public static string LoadCommand(uint[] data, int bytesPerLine = 16, int? maxLength = null) {
            // Buffer.BlockCopy copies the raw memory of each uint, so the byte order follows the
            // machine's layout.
            byte[] bytes = new byte[data.Length * 4];
            Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
            return LoadCommand(bytes, bytesPerLine, maxLength);
        }

        /// <summary>
        /// Returns true when no element is nonzero, which includes an empty array.
        /// </summary>
        public static bool CleanEditor(uint[] data) {
            foreach(uint value in data) {
                if(value != 0) {
                    return false;
                }
            }

            return true;
        }
    }
}
