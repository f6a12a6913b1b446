using System;
using System.Runtime.CompilerServices;

namespace FtdiComms
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute( String str )
        {
        }
    }
}
