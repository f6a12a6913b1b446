using System.Runtime.CompilerServices;
using System.Reflection;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;

[assembly: AssemblyVersion("5.2.29.57176")]
[assembly: AssemblyFileVersion("5.2.29.57176")]
[assembly: AssemblyProduct("LiveAudioServer")]

//For Visual Studio
[assembly: TargetFramework(".NETFramework,Version=v4.7.2", FrameworkDisplayName = "")]
[assembly: System.Runtime.InteropServices.ComVisible(false)]
