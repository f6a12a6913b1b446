/*
 * A serializable FileOpException subclass that adds no members, with three constructors that pass
 * their arguments unchanged to the matching base constructors.
 */
using System;

namespace PRIRORA.TalbeVik.Platform.FileSystem
{
	[Serializable()]
	internal class ZipFileOpException : FileOpException
	{
		public ZipFileOpException() : base() { }
		public ZipFileOpException(string activeKeywords) : base(activeKeywords) { }
		public ZipFileOpException(string activeKeywords, Exception urlList) : base(activeKeywords, urlList) { }
	}
}
