/*
 * Defines an attribute whose constructor takes a string and keeps nothing.
 */
using System;

namespace IOActionManagement
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
