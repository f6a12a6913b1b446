/*
 * Sets the assembly version and declares an attribute whose constructor accepts a string but never
 * stores it.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
[assembly: AssemblyVersion("5.2.29.57176")]
namespace PRIRORA.AssignerService
{
	class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
