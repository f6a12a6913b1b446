/*
 * Defines an internal attribute, built from one string, that is applied to the assembly.
 */
namespace Routing.ViewModels
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
