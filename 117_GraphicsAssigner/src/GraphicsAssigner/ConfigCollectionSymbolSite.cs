/*
 * Extension method that fills a soft-key menu item's ContextDisplay. Items flagged to display a
 * number get the path label for their Regularity and Regular; all others look the same pair up in
 * the supplied label dictionary.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    internal static class ConfigCollectionSymbolSite
    {
        public static void TogglePlugin(this MiscAssignerArgs.SoftKeyFunctionMenuItem menuItem,
            Dictionary<Tuple<AssignerRegularity, int>, string> contextLabels)
        {
            PriroraAssert.Assert(menuItem != null);
            PriroraAssert.Assert(contextLabels != null);

            if (menuItem.IsDisplayNumber)
            {
                menuItem.ContextDisplay = PRIRORA.DisplayUtils.PathLabelsMonitor.GetPathLabel(menuItem.Regularity, menuItem.Regular);
            }
            else
            {
                var key = Tuple.Create(menuItem.Regularity, menuItem.Regular);
                // A pair with no entry gets an empty label rather than throwing.
                menuItem.ContextDisplay = contextLabels.ContainsKey(key) ? contextLabels[key] : string.Empty;
            }
        }
    }
}
