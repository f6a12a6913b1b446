using System;

namespace MeterSlots
{
	class AssemblyInfoAttribute
		: Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
