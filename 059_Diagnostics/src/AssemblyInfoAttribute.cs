namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Solely to make Visual Studio stop complaining about an undefined
    /// assembly attribute.
    /// </summary>
    class AssemblyInfoAttribute : System.Attribute
    {
        /// <summary>
        /// The argument is ignored; the attribute carries no data.
        /// </summary>
        public AssemblyInfoAttribute(string str)
        { }
    }
}
