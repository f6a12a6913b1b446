/*
 * Attribute that takes a string argument and stores nothing.
 */
using System;

namespace PRIRORA.TempestDante.Metering
{
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
