using System.Reflection;
using System.Runtime.CompilerServices;
using System.Resources;

[assembly: AssemblyTitle("OverviewScreen")]

[assembly: AssemblyDescription("")]

[assembly: AssemblyConfiguration("")]

[assembly: AssemblyCompany("Example Company")]

[assembly: AssemblyProduct("OverviewScreen")]

[assembly: AssemblyCopyright("Copyright ©  2020")]

[assembly: AssemblyTrademark("")]

[assembly: AssemblyCulture("")]

[assembly: AssemblyVersion("3.3.14.26009")]

[assembly: AssemblyFileVersion("3.3.14.26009")]
