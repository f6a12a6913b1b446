/*
 * An attribute whose constructor takes a string and discards it.
 */
using System;

namespace BridgeDevice
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
