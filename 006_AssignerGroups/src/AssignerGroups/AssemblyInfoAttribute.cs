/*
 * Marks the assembly as not CLS-compliant and not visible to COM, and defines an internal
 * attribute whose constructor takes a string and discards it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

[assembly: CLSCompliant(false)]

[assembly: ComVisible(false)]
namespace PRIRORA.AssignerGroups {
	internal class AssemblyInfoAttribute : Attribute {
		[SuppressMessage("Microsoft.MSInternal", "CA903:InternalsShouldNotBeExposed")]
		public AssemblyInfoAttribute(string str) {
		} // ctor
	} // class AssemblyInfoAttribute
} // namespace AssignerGroups
