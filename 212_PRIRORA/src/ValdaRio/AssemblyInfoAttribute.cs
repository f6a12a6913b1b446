/*
 * Declares an attribute that accepts a single string argument and discards it.
 */
using System;

namespace PRIRORA.ValdaRio
{
	class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str) { }
	}
}
