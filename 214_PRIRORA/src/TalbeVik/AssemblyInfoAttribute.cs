/*
 * Declares an attribute that takes one string, which its constructor discards.
 */
using System;

namespace PRIRORA.TalbeVik
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
