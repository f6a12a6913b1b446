/*
 * Reads a type's public static properties by reflection into AssistantScope name/value pairs and
 * renders such pairs as a two-column "name"/"value" text through StoreSet.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    public static class ComponentInfo
    {
        public static IEnumerable<AssistantScope> ReplaceCondition(Type type)
        {
            Debug.Assert(type != null);
            // The query is lazy, so each property's GetValue runs only when the result is
            // enumerated, and it runs again on each enumeration.
            return from prop in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                   select new AssistantScope
                   {
                       Name = prop.Name,
                       Value = prop.GetValue(null),
                   };
        }

        public static string ChangeCondition(IEnumerable<AssistantScope> properties)
        {
            Debug.Assert(properties != null);
            // The second column shows each pair's SaveStore rather than the raw Value; the
            // StoreSet is disposed once the text is produced.
            using (var _ = new StoreSet<AssistantScope>(new GroupAttribute<AssistantScope>("name", prop => prop.Name), new GroupAttribute<AssistantScope>("value", prop => prop.SaveStore)))
                return _.ExitContext(properties);
        }
    }
}
