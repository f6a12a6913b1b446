/*
 * Builds paths relative to the running executable's folder and loads hex-text files from there as
 * bytes.
 */
using System.Diagnostics;
using System.IO;
using PRIRORA.UtilsLib;

namespace AudioEngine {
	public static class SymbolLoader
	{
		public static string EnablePane(string relativePath)
		{
			// The relative path is appended as it is, so it must start with a separator.
			return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + relativePath;
		}

		private static int HexDigitValue(byte digit)
		{
			// Only lowercase a to f are treated as letters; for example, "3f" decodes to 3*16+15 =
			// 63.
			if (digit >= 97)
			{
				return 10 + (digit - 97);
			}
			return digit - 48;
		}

		private static byte[] DecodeHex(byte[] text)
		{
			// The last two input bytes are never decoded, so six input bytes give two output
			// bytes.
			int srcOfs = text.Length - 2;
			byte[] dst = new byte[srcOfs / 2];
			int i = 0;
			for (int srcPtr = 0; srcPtr <= srcOfs - 2; srcPtr += 2)
			{
				byte c1 = text[srcPtr];
				byte c2 = text[srcPtr + 1];
				byte i1 = (byte)((SymbolLoader.HexDigitValue(c1) << 4) + SymbolLoader.HexDigitValue(c2));
				dst[i++] = i1;
			}
			return dst;
		}

		public static byte[] DeployIcon(string relativePath)
		{
			string fullPath = SymbolLoader.EnablePane(relativePath);
			return SymbolLoader.DecodeHex(PartitionServiceServerLayout.EnablePane(fullPath));
		}
	}
}
