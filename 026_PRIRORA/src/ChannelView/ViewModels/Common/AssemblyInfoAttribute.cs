/*
 * Declares an attribute whose constructor takes one string and keeps nothing.
 */
using System;

namespace ChannelView.ViewModels.Common
{
	class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
