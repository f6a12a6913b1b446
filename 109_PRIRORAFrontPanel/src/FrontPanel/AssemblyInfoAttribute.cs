/*
 * Declares an internal attribute whose constructor accepts a string but stores nothing.
 */
using System;

namespace FrontPanel
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
