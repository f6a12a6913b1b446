/*
 * Attribute applied with a single string argument; it exposes no properties.
 */
using System;

namespace ValdaRio.Platform
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
