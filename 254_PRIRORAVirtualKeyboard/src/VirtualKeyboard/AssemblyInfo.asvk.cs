/*
 * Attribute whose constructor takes one string and stores nothing.
 */
using System;

namespace VirtualKeyboard
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
