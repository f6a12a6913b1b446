/*
 * Declares an attribute that takes one string argument and keeps nothing from it.
 */
namespace PatchRouting
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
