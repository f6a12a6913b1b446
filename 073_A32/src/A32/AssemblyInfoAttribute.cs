/*
 * Custom attribute whose constructor takes a string but ignores it, so nothing is stored.
 */
using System;

namespace A32
{
  class AssemblyInfoAttribute : Attribute
  {
    public AssemblyInfoAttribute(String str)
    {
    }
  }
}
