/*
 * Pairs a zip entry's path name with a MemoryStream holding that entry's extracted bytes.
 */
using System.IO;


namespace PRIRORA.TalbeVik.Platform.FileSystem
{
	public class ZipEntryStreamData
	{
		private string pathName;
		private MemoryStream stream;

		public ZipEntryStreamData()
		{
		}

		public string ZipEntryPathName
		{
			get { return pathName; }
			set { pathName = value; }
		}

		public MemoryStream ZipEntryStream
		{
			get { return stream; }
			set { stream = value; }
		}
	}
}
