/*
 * Attribute class whose constructor accepts one string and discards it.
 */
namespace TempestDante.IODevice.OfflineSetup.Remote
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
