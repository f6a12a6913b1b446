using System;

namespace SnmpService
{
    /// <summary>
    /// Carries build information for the assembly.
    /// </summary>
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
