/*
 * Defines an attribute whose constructor takes one string and stores nothing.
 */
namespace GraphicsAssigner
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
