/*
 * Marks the assembly CLS-compliant and defines an attribute that accepts a string but keeps
 * nothing.
 */
using System;

[assembly: CLSCompliant(true)]

namespace PRIRORA.TempestUtils
{
    internal class AssemblyInfoAttribute : Attribute
    {
        /// <summary>
        /// The string argument is neither stored nor exposed, so readers of the attribute cannot
        /// recover it.
        /// </summary>
        public AssemblyInfoAttribute(String str) { }
    }
}
