/*
 * Attribute taking one string argument, which the constructor discards without storing.
 */
using System;
using System.Runtime.CompilerServices;

namespace PRIRORA.XLightBridge
{

  class AssemblyInfoAttribute : Attribute
  {
    public AssemblyInfoAttribute(string str)
    {

    }

  }

}
