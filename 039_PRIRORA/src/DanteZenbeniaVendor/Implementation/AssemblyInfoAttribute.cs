/*
 * Declares an attribute that takes one string argument and keeps nothing.
 */
using System;

namespace PRIRORA.DanteZenbeniaVendor.Implementation
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
