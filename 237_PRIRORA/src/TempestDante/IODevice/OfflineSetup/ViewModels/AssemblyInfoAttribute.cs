/*
 * Defines an attribute whose constructor takes one string but keeps no value.
 */
namespace TempestDante.IODevice.OfflineSetup.ViewModels
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public  AssemblyInfoAttribute(string str)
        {
        }
    }
}
