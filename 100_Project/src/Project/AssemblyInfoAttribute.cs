/*
 * Declares an attribute that takes one string argument, which the constructor discards.
 */
using System;

namespace PRIRORA.ProjectLib
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
