/*
 * Sets the assembly file version and declares an attribute whose string argument is ignored.
 */
using System;
using System.Reflection;
[assembly: AssemblyFileVersionAttribute("5.2.29.57176")]
namespace TempestDante.IODevice.OfflineSetup.NetworkUIClient
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
