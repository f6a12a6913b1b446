/*
 * Sets the assembly version and declares an attribute that ignores its string argument.
 */
using System;
using System.Reflection;

[assembly: AssemblyVersion("5.2.29.57176")]

namespace UIFramework
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
