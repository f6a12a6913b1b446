/*
 * Declares an attribute that accepts one string and stores nothing.
 */
using System;

namespace RenveliaDanteDevice
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
