namespace UIFramework.Assignment
{
    using System;

    /// <summary>
    /// 附加信息的特性。
    /// </summary>
    internal class AssemblyInfoAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyInfoAttribute"/> class.
        /// </summary>
        public AssemblyInfoAttribute(String str)
        {
        }
    }
}
