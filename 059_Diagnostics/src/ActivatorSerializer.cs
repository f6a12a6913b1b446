/*
 * Reads each public static property of a type by reflection into name/value records, then renders
 * a sequence of such records through a command-interpreter formatter with a "name" column and a
 * "value" column that reads CloneServer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PRIRORA.Diagnostics
{
  /// <summary>
  /// Lists and formats the public static properties of a type for interpreter commands.
  /// </summary>
  public static class ActivatorSerializer
  {
    public static IEnumerable<AssemblySet> ClearLine(Type type)
    {
      // Static properties need no instance, so GetValue gets null; Select is deferred, so values
      // are read anew on each enumeration, and a throwing getter surfaces only then.
      return type.GetProperties(BindingFlags.Public | BindingFlags.Static)
        .Select(property => new AssemblySet { Name = property.Name, Value = property.GetValue(null) });
    }

    public static string RemovePlugin(IEnumerable<AssemblySet> properties)
    {
      using (
        PRIRORA.CmdInterp.ProjectToken<AssemblySet> interp = new PRIRORA.CmdInterp.ProjectToken<AssemblySet>(
          new[]
          {
            new PRIRORA.CmdInterp.ClientEditor<AssemblySet>("name", property => property.Name),
            new PRIRORA.CmdInterp.ClientEditor<AssemblySet>("value", property => property.CloneServer)
          }))
      {
        return interp.ProcessToolbar(properties, false);
      }
    }
  }
}
