/*
 * Custom attribute accepting one string argument, which its constructor does not store.
 */
using System;

namespace PRIRORA.WelveZo.Diagnostics
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
