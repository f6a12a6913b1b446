/*
 * An attribute whose constructor takes one string and keeps nothing.
 */
using System;

namespace ConsoleIO
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute (String str)
        {
        }
    }
}
