using System;

using PRIRORA.TalbeVik.FileSystem;

namespace PRIRORA.TalbeVik
{
	/// <summary>
	///   An exception created when a FileUtil operation failed
	///   despite there being no exception thrown from the underlying
	///   BCL Disk I/O operation.
	/// </summary>
	internal class FileUtilException : FileOpException
	{
		/// <summary>
		///   Contruct an instance with no textual description.
		/// </summary>
		public FileUtilException() : base()
		{
		}

		/// <summary>
		///   Contruct an instance with a textual
		///   description.
		/// </summary>
		/// <param name="message">
		///   Information about the cause of the failure.
		/// </param>
		public FileUtilException(string message) : base(message)
		{  
		}

		/// <summary>
		///   Contruct an instance with specified cause
		///   exception and textual description.
		/// </summary>
		/// <param name="message">
		///   Information about the cause of the failure.
		/// </param>
		/// <param name="innerException">
		///   The exception that was the cause of this failure.
		/// </param>
		public FileUtilException(string message, Exception innerException) : base(message, innerException)
		{   
		}
	}

}
