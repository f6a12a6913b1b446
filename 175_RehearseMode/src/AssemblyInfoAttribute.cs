/*
 * Attribute that takes one string and discards it, storing nothing.
 */
using System;

namespace RehearseMode
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
