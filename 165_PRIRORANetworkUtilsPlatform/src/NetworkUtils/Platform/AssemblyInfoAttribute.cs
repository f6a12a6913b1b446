/*
 * An attribute whose constructor takes one string and stores nothing.
 */
using System;

namespace PRIRORA.NetworkUtils.Platform
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
