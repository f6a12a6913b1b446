/*
 * Defines an internal attribute whose constructor takes one string and keeps none of it.
 */
namespace PRIRORA.GPIO32.Driver
{
	using System;

	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)	{ }
	}
}
