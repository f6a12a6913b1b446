namespace PRIRORA.UtilsLib
{
	using System.IO;

	public static class ResourceUtility
	{
		/// <summary>
		/// Reads the whole content of a file into a byte array.
		/// </summary>
		public static byte[] ReadAllBytes(string path)
		{
			byte[] buffer;

			using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				// The cast limits files to int.MaxValue bytes; the loop repeats because Read may
				// return fewer bytes than asked.
				int length = (int)stream.Length;
				buffer = new byte[length];
				int read;
				int offset = 0;
				while ((read = stream.Read(buffer, offset, length - offset)) > 0)
					offset += read;
			}
			return buffer;
		}
	}
}
