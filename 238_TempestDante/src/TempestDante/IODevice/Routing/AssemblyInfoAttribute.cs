/*
 * Defines an attribute type whose constructor takes a single string.
 */
using System;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }
}
