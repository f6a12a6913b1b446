using System;

namespace Blacklight.Bridge
{
    /// <summary>
    /// This attribute specifies metadata for a plugin assembly.
    /// </summary>
    class AssemblyInfoAttribute : Attribute
    {
        /// <summary> Initialises an instance of the <see cref="AssemblyInfoAttribute"/> class. </summary>
        public AssemblyInfoAttribute(string str)
        {
            // Must have constructor taking a string.
        }
    }
}
