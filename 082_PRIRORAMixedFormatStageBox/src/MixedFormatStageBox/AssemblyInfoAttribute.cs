/*
 * Internal attribute that takes one string argument and exposes no members.
 */
using System;

namespace PRIRORA.MixedFormatStageBox
{
	class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute (string data) { }
	}
}
