/*
 * Declares an attribute whose constructor takes a string and discards it.
 */
namespace A32.ViewModels
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
