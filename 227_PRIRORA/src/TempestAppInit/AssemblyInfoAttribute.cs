/*
 * Attribute whose constructor takes a string and keeps nothing.
 */
using System;

namespace TempestAppInit
{
	class AssemblyInfoAttribute: Attribute
	{
		public AssemblyInfoAttribute(string str) { }
	}
}
