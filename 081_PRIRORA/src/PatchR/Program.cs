/*
 * Declares an attribute whose constructor takes a string but stores nothing.
 */
using System;
using System.Runtime;

namespace PatchR
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
