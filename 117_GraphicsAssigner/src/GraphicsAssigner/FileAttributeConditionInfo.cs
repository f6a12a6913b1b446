/*
 * Fills in the ContextDisplay text of a soft-key menu item, either from a path label or from a
 * name lookup.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;

namespace GraphicsAssigner
{
    internal static class FileAttributeConditionInfo
    {
        public static void ProcessPlugin(this MiscAssignerArgs.SoftKeyFunctionMenuItem item, Dictionary<Tuple<AssignerRegularity, int>, string> nameStore)
        {
            // Items that display a number take the path label for their regularity and regular,
            // and the store is not consulted.
            if (item.IsDisplayNumber)
            {
                item.ContextDisplay = PathLabelsMonitor.GetPathLabel(item.Regularity, item.Regular);
                return;
            }
            var index = Tuple.Create(item.Regularity, item.Regular);
            // A pair missing from nameStore shows an empty string.
            item.ContextDisplay = nameStore.ContainsKey(index) ? nameStore[index] : string.Empty;
        }
    }
}
