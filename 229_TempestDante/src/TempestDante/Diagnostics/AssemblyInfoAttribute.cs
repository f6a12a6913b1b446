/*
 * Declares an attribute whose constructor takes one string and stores nothing.
 */
namespace PRIRORA.TempestDante.Diagnostics {
using System;

internal class AssemblyInfoAttribute : Attribute
{
    public AssemblyInfoAttribute(string str)
    {
    }
}
}
