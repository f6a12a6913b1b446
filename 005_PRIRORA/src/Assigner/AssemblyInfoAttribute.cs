/*
 * Attribute that takes a string argument and discards it without storing it.
 */
using System;

namespace PRIRORA.AssignerLib
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }
}
