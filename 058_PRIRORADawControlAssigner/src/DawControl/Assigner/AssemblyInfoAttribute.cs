/*
 * Attribute taking one string, which its constructor discards.
 */
namespace DawControl.Assigner
{
    class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
