/*
 * Declares an attribute whose constructor takes a string but stores nothing.
 */
namespace A16_D16.ViewModels
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
