/*
 * Reads the public static properties of a type into name/value items, and renders such items as a
 * two-column table headed "name" and "value".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    public static class DeploymentSettings
    {
        public static IEnumerable<WindowHelper> UnregisterMemory(Type type)
        {
            // GetValue(null) works here because only static properties are selected; the values
            // are read lazily, on each enumeration.
            return type.GetProperties(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)
                .Select(property => new WindowHelper { Name = property.Name, Value = property.GetValue(null) });
        }

        public static string RemoveToolbox(IEnumerable<WindowHelper> items)
        {
            // The table is disposed as soon as its text has been produced.
            using (var table = new ConditionDictionary<WindowHelper>(
                new DatabaseScope<WindowHelper>("name", item => item.Name),
                new DatabaseScope<WindowHelper>("value", item => item.UncheckSymbol)))
            {
                return table.EnableToolbar(items, false);
            }
        }
    }
}
