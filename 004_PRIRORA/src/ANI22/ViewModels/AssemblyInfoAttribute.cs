/*
 * Declares an attribute that takes a single string and ignores it.
 */
using System;
namespace ANI22.ViewModels
{
	class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute ( string str ) {}
	}
}
