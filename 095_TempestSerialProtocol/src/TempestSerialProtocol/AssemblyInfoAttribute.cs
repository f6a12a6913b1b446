using System;

[assembly: TempestSerialProtocol.AssemblyInfoAttribute("$Header: /PRIRORA Project Source/TempestSerialProtocol/AssemblyInfo.cs 8     2/15/19 16:35 jdoe $")]
namespace TempestSerialProtocol {
  class AssemblyInfoAttribute : Attribute {
    public AssemblyInfoAttribute(string str) { }
  }
}
