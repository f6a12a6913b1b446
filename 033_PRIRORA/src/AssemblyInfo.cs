using System;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using PRIRORA.UtilsLib.Annotations;

[assembly: AssemblyTitle("ConsoleIO")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Northwind Audio")]
[assembly: AssemblyProduct("Ascent")]
[assembly: AssemblyCopyright("Copyright © Northwind Audio 2015")]
[assembly: AssemblyTrademark("Northwind Audio")]
[assembly: NeutralResourcesLanguage("en")]

// The assembly version has the format "{Major}.{Minor}.{Build}.{Revision}".
[assembly: AssemblyVersion("5.1.6.50848")]
[assembly: GuidAttribute("07e7abe1-ab99-467e-a55d-522ce65a3765")]

[assembly: AssemblyDelaySign(false)]
[assembly: CLSCompliant(true)]
[assembly: PRIRORA.UtilsLib.Annotations.DesignerCategory(StandardDesignerCategories.Physical)]
[assembly: AssemblyIndex("PROJECTSUBSYSTEM", Index = "52")]
