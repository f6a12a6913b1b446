/*
 * Sets assembly-wide metadata such as company, product, description and version. It also declares
 * a local attribute that attaches an information string to the assembly.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using PRIRORA.Severity;
using NetworkServiceManager;

[assembly: CompilationRelaxationsAttribute(CompilationRelaxations.NoStringInterning)]
[assembly: SecurityPermission(SecurityAction.RequestMinimum, Execution = true)]
[assembly: SecurityTransparent]
[assembly: AllowPartiallyTrustedCallers]
[assembly: CLSCompliantAttribute(true)]
[assembly: AssemblyCompany("PRIRORA")]
[assembly: AssemblyProduct("XYZFileName")]
[assembly: AssemblyDescription("Contains the C# definition of the class NetworkServiceManager which incorporates the NetworkServiceHost type. Allows services to be offered via command line.")]
[assembly: AssemblyVersion(XYZFileName.VersionString)]
[assembly: AssemblyInfoAttribute(VersionInformation.AssemblyInfoString)]

namespace NetworkServiceManager
{
    class AssemblyInfoAttribute : Attribute
    {
        /// <summary>
        /// The string is neither stored nor exposed by a property. It survives only as the
        /// attribute argument recorded in the assembly metadata, where reflection can read it back.
        /// </summary>
        public AssemblyInfoAttribute(string str)
        {

        }
    }
}
