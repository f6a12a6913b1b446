using System.Reflection;
using System.Runtime.InteropServices;
using SnmpService;

[assembly: AssemblyInfo("Name=SnmpService,Kind=Lib,Version=" + "2,4,0,20159" + ",ExportToBuildSystem=True")]
[assembly: AssemblyTitle("SnmpService")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Lorsavia")]
[assembly: AssemblyProduct("")]
[assembly: AssemblyCopyright("Copyright © 2013")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: ComVisible(false)]
[assembly: Guid("55f2c1aa-c150-480e-b517-9ec543a8f2d6")]
[assembly: AssemblyVersion("5.2.29.57176")]
[assembly: AssemblyFileVersion("5.2.29.57176")]
