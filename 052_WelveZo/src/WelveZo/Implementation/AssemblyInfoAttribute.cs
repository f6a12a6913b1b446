/*
 * Attribute that takes one string; the constructor stores nothing.
 */
using System;

namespace PRIRORA.WelveZo.Implementation
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
