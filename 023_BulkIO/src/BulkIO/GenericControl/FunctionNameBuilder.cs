/*
 * Builds a function's full name from a port: the port's own prefix, then "Secondary" for secondary
 * ports, then the fixed base name.
 */
using System;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl.Functions;

namespace BulkIO.GenericControl
{
  internal class FunctionNameBuilder
  {
    private readonly string functionName;

    public FunctionNameBuilder(string functionName)
    {
      this.functionName = functionName;
    }

    /// <summary>
    /// Only primary and secondary port drivers are handled; any other port type throws
    /// NotSupportedException.
    /// </summary>
    public string Build(MadiPortDriver port)
    {
      // format the string for the function name with all prefixes.
      string prefix = port.BuildFunctionNamePrefix();

      if (port is PrimaryMadiPortDriver)
        return prefix + this.functionName;
        
      if (port is SecondaryMadiPortDriver)
        return prefix + "Secondary" + this.functionName;

      throw new NotSupportedException(string.Format("Unsupported port type {0}", port.GetType()));
    }
  }
}
