using System.Reflection;
using System.Runtime.CompilerServices;
using System.Resources;
using MeterDataReceiverLib;

[assembly: AssemblyTitle("MeterDataReceiverLib")]
[assembly: AssemblyDescription("Receives meter data from DSP and DAW in io, meters, and accbank services")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("PRIRORA")]
[assembly: AssemblyProduct("MeterDataReceiverLib")]
[assembly: NeutralResourcesLanguage("en")]

[assembly: AssemblyInfo("Meter data receiver library")]
/* VersionSpec 5.2.29 */
