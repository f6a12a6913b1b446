/*
 * An attribute whose constructor accepts a string and ignores it.
 */
using System;

namespace PRIRORA.UIConfig
{
    class AssemblyInfoAttribute : Attribute
           {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
