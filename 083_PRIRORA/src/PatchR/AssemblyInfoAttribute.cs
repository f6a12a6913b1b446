/*
 * Declares an attribute class whose constructor takes one string.
 */
using System;
using System.Runtime.CompilerServices;

namespace PatchR
{
  class AssemblyInfoAttribute : Attribute
  {
    /// <summary>
    /// The argument is neither stored nor read.
    /// </summary>
    public AssemblyInfoAttribute(string str)
    {

    }
  }
}
