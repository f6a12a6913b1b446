using System;
using System.Reflection;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle(ThisAssembly.Title)]
[assembly: AssemblyDescription(ThisAssembly.Description)]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany(ThisAssembly.Company)]
[assembly: AssemblyProduct(ThisAssembly.Product)]
[assembly: ComVisible(false)]

namespace MidiUtils
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
