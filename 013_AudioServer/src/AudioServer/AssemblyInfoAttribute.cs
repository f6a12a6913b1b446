/*
 * Defines an attribute whose constructor takes one string and discards it.
 */
using System;

namespace AudioServer
{
	class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str) {}
	}
}
