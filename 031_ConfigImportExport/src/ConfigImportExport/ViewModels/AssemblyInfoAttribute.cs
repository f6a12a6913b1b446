/*
 * Declares an attribute whose constructor takes a string and discards it.
 */
using System;

namespace PRIRORA.ConfigImportExport.ViewModels
{
	class AssemblyInfoAttribute: Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
