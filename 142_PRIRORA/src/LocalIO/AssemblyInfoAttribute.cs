/*
 * An attribute whose constructor accepts a string and discards it.
 */
using System;

namespace LocalIO
{
    // LocalIO
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute( String str ) { }
    }
}
