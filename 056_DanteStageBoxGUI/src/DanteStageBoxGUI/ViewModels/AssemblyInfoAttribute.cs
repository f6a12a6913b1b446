/*
 * Declares an internal attribute that is applied with one string argument.
 */
using System;

namespace DanteStageBoxGUI.ViewModels
{
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
