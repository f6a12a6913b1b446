/*
 * Attribute that takes one string argument and stores nothing.
 */
using System;

namespace PRIRORA.TempestDante
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
