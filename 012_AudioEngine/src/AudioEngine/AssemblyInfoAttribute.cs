/*
 * Defines an internal attribute whose constructor accepts a string argument and ignores it.
 */
using System;

namespace AudioEngine
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
