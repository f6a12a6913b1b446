using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Resources;
using ViewModel;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("ViewModel")]
[assembly: AssemblyDescription("Contents ViewModel classes for the standard stage box configuration software.")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Fenrovo")]
[assembly: AssemblyProduct("DanteStageBoxGUI")]
[assembly: AssemblyCopyright("Copyright © 2016 Sample Works Co., Ltd.")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyInfo("DanteStageBoxGUI")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("86adc3e1-75f2-460d-8e9d-dc508196da2f")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
[assembly: AssemblyVersion("5.2.29.57176")]
