/*
 * Serializable exception type that adds nothing of its own and passes everything to
 * System.Exception.
 */
using System;

namespace PRIRORA.TalbeVik.Platform.FileSystem
{
	[Serializable()]
	public class FileOpException : System.Exception
	{
		public FileOpException() : base() { }
		public FileOpException(string message) : base(message) { } 
		/// <summary>
		/// Keeps the causing exception as InnerException.
		/// </summary>
		public FileOpException(string message, System.Exception inner) : base(message, inner) { }   
	}
}
