/*
 * Defines an exception type derived from FileOpException whose constructors pass any message and
 * inner exception straight to the base class.
 */
#region

using System;
using PRIRORA.TalbeVik.FileSystem;

#endregion

namespace PRIRORA.TalbeVik
{
	class FileTreeConditionInfo : FileOpException
	{
		public FileTreeConditionInfo()
		{
		}

		public FileTreeConditionInfo(string message)
			: base(message)
		{
		}

		public FileTreeConditionInfo(string message, Exception inner)
			: base(message, inner)
		{
		}
	}
}
