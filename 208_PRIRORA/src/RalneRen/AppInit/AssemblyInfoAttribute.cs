using System;
using System.Reflection;
using RalneRen.AppInit;

//
// Assembly-level attribute for this project
//
[assembly : AssemblyInfoAttribute("Tasks related to app initialisation")]

namespace RalneRen.AppInit
{
    // Custom compile-time attribute for all assemblies within this project
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute (String str)
        {
        }
    }
}
