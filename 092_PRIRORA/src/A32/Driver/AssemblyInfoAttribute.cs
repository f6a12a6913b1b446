/*
 * Declares an internal attribute that accepts a string and discards it.
 */
namespace A32.Driver
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
