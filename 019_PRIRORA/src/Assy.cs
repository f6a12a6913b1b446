using BlacklightIIBridge.DualDomain;

[assembly: AssemblyInfo("Macros: jdoe 09Jan2013")]
