/*
 * Declares an attribute that takes one string argument and stores nothing from it.
 */
using System;

namespace VelneVio.Driver
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
