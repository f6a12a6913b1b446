using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace GraphicsAssigner
{
    internal static class SoftKeyFunctionMenuItemExtensions
    {
        // Sets the context text of an item from a table keyed by regularity and index
        public static void ApplyContextDisplay(this SoftKeyFunctionMenuItem item, Dictionary<Tuple<AssignerRegularity, int>, string> contextNames)
        {
            var key = Tuple.Create(item.Regularity, item.Regular);
            // Items without an entry get an empty context, which selects Plain style unless the
            // regularity forces another.
            item.ContextDisplay = contextNames.ContainsKey(key) ? contextNames[key] : string.Empty;
        }
    }
}
