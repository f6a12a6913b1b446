using System.Reflection;
using System.Resources;

// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyCompany("Example Audio Company")]
[assembly: AssemblyProduct("Example Audio Company")]
[assembly: AssemblyTrademark("Tempest Dante")]

// The version of an assembly consists of four components:
//  - major,
//  - minor,
//  - build,
//  - revision.
// You can specify all the values or you can default the Revision and Build Numbers
// by using the '*' as shown below:

[assembly: AssemblyVersion("5.2.*")]

[assembly: NeutralResourcesLanguage("en")]
