using System;

[assembly: CLSCompliant(true)]

namespace TempestUtils
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(String str) { }
    }
}
