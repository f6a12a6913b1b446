/*
 * Defines an internal attribute applied with a single string argument.
 */
using System;

namespace PRIRORA.GpiIO
{
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
