// ReSharper disable once CheckNamespace
namespace ZenleLin
{
    // ReSharper disable once UnusedType.Local
    internal class AssemblyInfoAttribute : System.Attribute
    {
        /// <summary>
        /// The constructor discards its argument, so applying this attribute records nothing beyond
        /// its presence.
        /// </summary>
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
