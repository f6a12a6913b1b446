/*
 * Attribute taking one string argument, which its constructor ignores and never stores.
 */
using System;

namespace TempestDante.IODevice.Remote
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute( string str ) { }
    }
}
