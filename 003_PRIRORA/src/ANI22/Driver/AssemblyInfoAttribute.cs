/*
 * An attribute that takes one string argument and keeps nothing from it.
 */
using System;

namespace ANI22.Driver
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
