using System;

namespace PRIRORA.EmbeddedUtils
{
	/// <summary>
	/// Assembly information attribute.
	/// </summary>
	class AssemblyInfoAttribute : Attribute
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="str">String.</param>
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
