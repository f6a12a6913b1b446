/*
 * An attribute taking one string argument that it does not keep.
 */
using System;

namespace PRIRORA.TelviLor
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        { }
    }
}
