/*
 * Declares an internal attribute whose constructor accepts a string and discards it.
 */
namespace MidiIO
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
