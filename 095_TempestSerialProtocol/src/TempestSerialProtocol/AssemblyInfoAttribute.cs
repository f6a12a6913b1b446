/*
 * Defines an attribute whose constructor takes a string and discards it; it is applied once to
 * this assembly.
 */
using System;

[assembly: PRIRORA.TempestSerialProtocol.AssemblyInfoAttribute("$Header: /PRIRORA Project Source/TempestSerialProtocol/AssemblyInfo.cs 8     2/15/19 16:35 jdoe $")]
namespace PRIRORA.TempestSerialProtocol {
  class AssemblyInfoAttribute : Attribute {
    public AssemblyInfoAttribute(string str) { }
  }
}
