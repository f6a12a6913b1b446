using System;

namespace ConfigImportExport.ViewModels
{
	class AssemblyInfoAttribute: Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
