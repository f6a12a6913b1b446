/*
 * Declares an internal attribute whose constructor takes a string and does nothing with it.
 */
using System;

namespace GUIFramework.ModalDialog
{
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
