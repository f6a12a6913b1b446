/*
 * Attribute with one string constructor argument that it ignores and does not store.
 */
using System;

namespace GUIUtils
{
	class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
