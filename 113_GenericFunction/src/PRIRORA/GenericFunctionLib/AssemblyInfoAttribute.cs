/*
 * Internal attribute whose constructor takes a single string argument.
 */
using System;

namespace PRIRORA.GenericFunctionLib
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
