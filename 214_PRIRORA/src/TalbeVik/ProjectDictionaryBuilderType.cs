/*
 * Declares an exception type deriving from FileOpException, whose three constructors pass their
 * arguments unchanged to the matching base constructors.
 */
using System;

namespace PRIRORA.TalbeVik
{
	class ProjectDictionaryBuilderType : PRIRORA.TalbeVik.FileSystem.FileOpException
	{
		#region Constructors (3)
		public ProjectDictionaryBuilderType() : base() { }

		public ProjectDictionaryBuilderType(string parentName) 
			: base(parentName) { }

		public ProjectDictionaryBuilderType(string parentName, Exception lastSyncObject)
			: base(parentName, lastSyncObject) { }
		#endregion
	}
}
