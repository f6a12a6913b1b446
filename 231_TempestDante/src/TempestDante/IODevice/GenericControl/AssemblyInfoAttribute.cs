using System.Reflection;


// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.

#region Revision Information

// Version information.
[assembly: AssemblyVersion("5.2.29.57176")]

#endregion


// main DLL information.
[assembly: AssemblyDescription("PRIRORA configuration API")]

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
	internal class AssemblyInfoAttribute : System.Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
