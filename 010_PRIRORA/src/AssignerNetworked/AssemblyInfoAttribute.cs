/*
 * Declares an attribute whose constructor ignores its single string argument.
 */
using System;

namespace PRIRORA.AssignerNetworked
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
