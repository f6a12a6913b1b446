/*
 * Derives from FileOpException and only forwards an optional message and inner exception to base
 * constructors.
 */
using System;
using PRIRORA.TalbeVik.FileSystem;

namespace PRIRORA.TalbeVik
{
	internal class DriveInfoException : FileOpException
	{
		public DriveInfoException()
		{
		}

		public DriveInfoException(string message) : base(message)
		{
		}

		public DriveInfoException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
