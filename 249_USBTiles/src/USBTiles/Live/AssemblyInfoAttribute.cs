/*
 * Defines a custom attribute whose constructor takes a single string argument.
 */
using System;

namespace USBTiles.Live
{
	class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str){}
	}
}
