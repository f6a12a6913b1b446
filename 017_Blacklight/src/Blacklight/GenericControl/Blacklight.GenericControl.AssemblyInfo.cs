using System;
using System.Reflection;
using Blacklight.GenericControl;
using CompilationSystem.Definition;
using UtilsLib;

[assembly: AssemblyVersion(ProductVersion.Version)]
[assembly: AssemblyCompany("Example Audio Systems")]
[assembly: AssemblyProduct("PRIRORA SoN")]
[assembly: AssemblyInfo(ProductVersion.Version + "." + CompilationBuildNumber.BuildNumber)]

namespace Blacklight.GenericControl
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
