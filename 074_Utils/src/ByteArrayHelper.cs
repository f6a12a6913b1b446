/*
 * Reads a whole file into an array sized from the stream length, looping because one Read call can
 * return fewer bytes than requested.
 */
using System.IO;

namespace PRIRORA.UtilsLib
{
	public static class ByteArrayHelper
	{
		public static byte[] ReadAllBytes(string path)
		{
			byte[] bytes;
			using (System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
			{
				int length = (int)stream.Length;
				bytes = new byte[length];
				int read;
				int offset = 0;
				// The loop ends when Read returns 0, once offset reaches length.
				while ((read = stream.Read(bytes, offset, length - offset)) > 0)
				{
					offset += read;
				}
			}
			return bytes;
		}
	}
}
