/*
 * An attribute whose constructor takes one string and discards it, so it holds no state.
 */
using System;

namespace PRIRORA.SB_32_24
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
