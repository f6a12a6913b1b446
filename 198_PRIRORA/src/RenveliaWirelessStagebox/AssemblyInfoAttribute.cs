/*
 * Declares an attribute that takes one string and stores nothing.
 */
namespace RenveliaWirelessStagebox
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str) 
        { }
    }
}
