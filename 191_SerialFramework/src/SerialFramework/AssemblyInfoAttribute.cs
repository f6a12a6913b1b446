/*
 * Sets the assembly version attributes and declares an internal attribute type whose constructor
 * accepts a string and discards it.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

[assembly: AssemblyVersion("5.2.29.57176")]
[assembly: AssemblyFileVersion("5.2.29.57176")]
[assembly: AssemblyInformationalVersion("5.2.29.57176+6b8f08c5c59ac705ea9d2fec47be335bf2ffacba")]

namespace PRIRORA.SerialFramework
{
	class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
