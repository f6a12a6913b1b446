using System;


namespace PRIRORA.DisplayUtils
{
    /// <summary>
    ///  For Design Time Attribute in Xaml Files
    /// </summary>
    internal class AssemblyInfoAttribute : Attribute
    {
        /// <summary>
        /// The argument is ignored; the attribute only has to exist so that XAML design-time
        /// attributes compile.
        /// </summary>
        public AssemblyInfoAttribute( string str )
        {
        }
    }
}
