/*
 * Internal attribute whose constructor ignores its string, so instances store no value.
 */
using System;

namespace VelneVio
{
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
