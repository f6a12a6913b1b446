/*
 * Declares an attribute whose constructor takes a string and discards it.
 */
using System;
using System.Runtime.CompilerServices;

namespace PRIRORA.FtdiComms
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute( String str )
        {
        }
    }
}
