/*
 * An attribute whose constructor takes a string and keeps nothing of it.
 */
namespace PRIRORA.AssignerInterface
{
	using System;
	class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}

	}
}
