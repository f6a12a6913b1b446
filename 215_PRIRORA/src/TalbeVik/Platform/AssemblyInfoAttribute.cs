/*
 * Attribute taking one string argument, which its constructor discards.
 */
using System;


namespace PRIRORA.TalbeVik.Platform
{
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
