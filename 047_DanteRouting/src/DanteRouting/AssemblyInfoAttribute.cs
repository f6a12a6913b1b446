namespace PRIRORA.DanteRouting
{
    using System;

    /// <summary>
    /// Definition of the version information mutation. 
    /// Use a pre-build "sed" command to add this attribute to suppress and then override current version information 
    /// with the CruiseControl.net value.
    /// </summary>
    internal class AssemblyInfoAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyInfoAttribute"/> class.
        /// </summary>
        /// <param name="str">str value</param>
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
