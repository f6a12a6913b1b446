/*
 * Declares a custom attribute whose constructor accepts a string and discards it.
 */
using System;

namespace KvmCard
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
