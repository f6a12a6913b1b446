/*
 * Defines an attribute that accepts a string argument and keeps nothing.
 */
using System;
namespace LiveRecorder
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
