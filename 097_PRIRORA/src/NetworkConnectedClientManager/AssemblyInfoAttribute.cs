/*
 * Defines an attribute whose constructor takes a string and discards it.
 */
using System;

namespace PRIRORA.NetworkConnectedClientManagerLib
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
