/*
 * Declares an attribute whose constructor takes one string and keeps nothing from it.
 */
using System;

namespace A16_D16.Driver
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
