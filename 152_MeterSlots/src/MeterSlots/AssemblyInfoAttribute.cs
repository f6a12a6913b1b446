/*
 * Declares an attribute whose constructor takes a string and discards it.
 */
using System;

namespace PRIRORA.MeterSlotsLib
{
	class AssemblyInfoAttribute
		: Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
