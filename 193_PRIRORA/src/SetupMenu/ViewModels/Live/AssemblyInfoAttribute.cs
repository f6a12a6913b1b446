using System;
using System.Runtime.InteropServices;

// Setting ComVisible to false makes the types in this assembly not visible
// to COM components.  If you need to access a type in this assembly from
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("eaf89b3c-f3a6-4485-bd2a-445a8fcda05e")]

// NOSONAR --- class @ namespace is intentional for subsequent use of AssemblyInfoAttribute within pre-processor directives
[assembly: SetupMenu.ViewModels.Live.AssemblyInfo("SetupMenu.ViewModels.Live")]
namespace SetupMenu.ViewModels.Live
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
