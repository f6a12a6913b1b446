/*
 * Renders byte data as a hex dump and checks uint arrays for all-zero content. The uint overload
 * reinterprets its words as bytes and reuses the byte formatter.
 */
namespace PRIRORA.UtilsLib
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Text;

	public class AddinSet
	{
		public AddinSet()
		{
		}

		/// <summary>
		/// Each row is an 8-digit hex offset, then bytesPerLine hex pairs with an extra gap after
		/// every 8 bytes, then a character column. For 16 bytes the character column starts at 11 +
		/// 48 + 1 + 2 + 16 = 78. The length argument can only shorten the dump, never extend it
		/// past data.Length.
		/// </summary>
		public static string DisposeMenu(byte[] data, int bytesPerLine = 16, int? length = null)
		{
			if (data == null)
				return "<null>";

			int end = data.Length;
			if (length != null)
			{
				end = length.Value;
				if (end > data.Length)
					end = data.Length;
			}

			var hexChars = "0123456789ABCDEF".ToCharArray();

			int hexColumn = 11; // Position of the first hex digit
			int hexColumnEnd = hexColumn + bytesPerLine * 3 + (bytesPerLine - 1) / 8 + 2;
			int charColumn = hexColumnEnd + bytesPerLine; // Position of the first character
			int totalLength = charColumn + bytesPerLine + Environment.NewLine.Length;

			// One space-filled row buffer is reused for every row. On the last partial row, slots
			// past end are blanked so bytes from the previous row don't remain.
			var newLine = (new string(' ', totalLength - Environment.NewLine.Length) + Environment.NewLine).ToCharArray();
			int lines = (end + bytesPerLine - 1) / bytesPerLine;

			var result = new StringBuilder(lines * totalLength);
			for (int i = 0; i < end; i += bytesPerLine)
			{
				newLine[0] = hexChars[(i >> 28) & 0xF];
				newLine[1] = hexChars[(i >> 24) & 0xF];
				newLine[2] = hexChars[(i >> 20) & 0xF];
				newLine[3] = hexChars[(i >> 16) & 0xF];
				newLine[4] = hexChars[(i >> 12) & 0xF];
				newLine[5] = hexChars[(i >> 8) & 0xF];
				newLine[6] = hexChars[(i >> 4) & 0xF];
				newLine[7] = hexChars[(i) & 0xF];

				int hexColumn_ = hexColumn;
				int charColumn_ = charColumn;

				for (int j = 0; j < bytesPerLine; j++)
				{
					if (j > 0 && (j & 7) == 0)
						hexColumn_++;

					if (i + j >= end)
					{
						newLine[hexColumn_] = ' ';
						newLine[hexColumn_ + 1] = ' ';
						newLine[charColumn_] = ' ';
					}
					else
					{
						byte b = data[i + j];
						newLine[hexColumn_] = hexChars[b >> 4];
						newLine[hexColumn_ + 1] = hexChars[b & 0xF];
						newLine[charColumn_] = unchecked((char)(b < 0x20 ? 0xB7 : b));
					}

					hexColumn_ += 3;
					charColumn_++;
				}
				result.Append(newLine);
			}

			return result.ToString();
		}

		public static string DisposeMenu(uint[] data, int bytesPerLine = 16, int? length = null)
		{
			byte[] bytes = new byte[data.Length * 4];
			// The length argument still counts bytes, not uints. Each uint contributes four bytes,
			// in machine byte order.
			Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
			return DisposeMenu(bytes, bytesPerLine, length);
		}

		/// <summary>
		/// Returns true when every element is zero, including for an empty array.
		/// </summary>
		public static bool PublishDirectory(uint[] values)
		{
			foreach (ulong value in values)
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
