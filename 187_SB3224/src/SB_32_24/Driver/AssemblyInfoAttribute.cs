/*
 * Declares an internal attribute whose single string argument is accepted and discarded, storing
 * nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace SB_32_24.Driver
{
	[SuppressMessage("ReSharper", "UnusedMember.Local")]
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	// ReSharper disable once InconsistentNaming
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str) {}
	}
}
