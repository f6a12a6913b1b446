/*
 * Declares an internal attribute whose constructor accepts a string and keeps nothing.
 */
using System;

namespace Communication.Ftdi
{
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
