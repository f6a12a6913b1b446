/*
 * An attribute with a single string constructor argument, which it discards without storing.
 */
using System;

namespace DawControl
{
	class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
