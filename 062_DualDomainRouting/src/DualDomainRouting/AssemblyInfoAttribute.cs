/*
 * An attribute whose constructor takes a string and stores nothing from it.
 */
namespace DualDomainRouting
{
    using System;

	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
			return;
		}
	}
}
