/*
 * Declares an attribute whose constructor takes one string and discards it.
 */
using System;

namespace GPIO32.ViewModels
{
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(String str) { }
	}
}
