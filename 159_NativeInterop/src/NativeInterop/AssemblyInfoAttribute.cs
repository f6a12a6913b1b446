/*
 * Defines an attribute that accepts one string argument and discards it.
 */
using System;

namespace PRIRORA.NativeInterop
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }

}
