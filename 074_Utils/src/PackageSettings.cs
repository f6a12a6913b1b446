/*
 * Formats bytes as a hex dump. Each line holds an eight-digit hex offset, the bytes as hex pairs
 * with an extra space after every eighth, and the bytes as text, where control bytes appear as a
 * middle dot. One fixed-width line buffer is overwritten for each row and appended to a pre-sized
 * builder. The uint overload copies the array's memory into bytes in platform byte order and
 * reuses the byte formatter.
 */
using System;
using System.Text;

namespace PRIRORA.UtilsLib
{
	public class PackageSettings
	{
		public static string ReplaceCondition(byte[] data, int bytesPerLine = 16, int? length = null)
		{
			if (data == null)
			{
				return "<null>";
			}
			int count = data.Length;
			if (length != null)
			{
				// A shorter length is honoured but is clamped to the array size; zero or a
				// negative length gives an empty string.
				count = length.Value;
				if (count > data.Length)
				{
					count = data.Length;
				}
			}
			char[] hexDigits = "0123456789ABCDEF".ToCharArray();
			int hexStart = 11;
			// With 16 bytes per line, the text column starts at 11 + 48 + 1 + 2 = 62, and (16 - 1)
			// / 8 gives one group gap.
			int textStart = hexStart + bytesPerLine * 3 + (bytesPerLine - 1) / 8 + 2;
			int lineLength = textStart + bytesPerLine + Environment.NewLine.Length;
			char[] line = (new string(' ', lineLength - Environment.NewLine.Length) + Environment.NewLine).ToCharArray();
			StringBuilder stringBuilder = new StringBuilder((count + bytesPerLine - 1) / bytesPerLine * lineLength);
			for (int i = 0; i < count; i += bytesPerLine)
			{
				line[0] = hexDigits[i >> 28 & 15];
				line[1] = hexDigits[i >> 24 & 15];
				line[2] = hexDigits[i >> 20 & 15];
				line[3] = hexDigits[i >> 16 & 15];
				line[4] = hexDigits[i >> 12 & 15];
				line[5] = hexDigits[i >> 8 & 15];
				line[6] = hexDigits[i >> 4 & 15];
				line[7] = hexDigits[i & 15];
				int hexPos = hexStart;
				int textPos = textStart;
				for (int j = 0; j < bytesPerLine; j++)
				{
					if (j > 0 && (j & 7) == 0)
					{
						hexPos++;
					}
					// On the final partial row these cells are blanked, because the buffer still
					// holds the previous row's characters.
					if (i + j >= count)
					{
						line[hexPos] = ' ';
						line[hexPos + 1] = ' ';
						line[textPos] = ' ';
					}
					else
					{
						byte b = data[i + j];
						line[hexPos] = hexDigits[(int)(b >> 4 & 15)];
						line[hexPos + 1] = hexDigits[(int)(b & 15)];
						line[textPos] = ((b < 32) ? '\u00B7' : ((char)b));
					}
					hexPos += 3;
					textPos++;
				}
				stringBuilder.Append(line);
			}
			return stringBuilder.ToString();
		}

		public static string ReplaceCondition(uint[] data, int bytesPerLine = 16, int? length = null)
		{
			byte[] bytes = new byte[data.Length * 4];
			Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
			return ReplaceCondition(bytes, bytesPerLine, length);
		}

		/// <summary>
		/// True only if every element is zero; an empty array also returns true.
		/// </summary>
		public static bool ChangeCondition(uint[] data)
		{
			foreach (uint value in data)
			{
				if (value != 0)
				{
					return false;
				}
			}
			return true;
		}
	}
}
