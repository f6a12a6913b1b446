using System.Reflection;

[assembly: AssemblyVersion("3.0.19.16040")]
