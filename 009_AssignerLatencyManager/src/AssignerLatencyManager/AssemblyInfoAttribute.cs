/*
 * Declares an attribute whose string constructor argument is not stored.
 */
using System;

namespace AssignerLatencyManager
{
	internal class AssemblyInfoAttribute : Attribute
	{ public AssemblyInfoAttribute(string str)
        {} }

} // namespace
