/*
 * Declares an internal attribute whose constructor takes a string but never stores it.
 */
using System;
namespace UIFramework.Assigner{
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
