/*
 * Declares a custom attribute whose constructor takes one string argument and keeps nothing.
 */
using System;

namespace D64
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) {}
    }
}
