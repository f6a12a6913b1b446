/*
 * Extension that fills a soft-key menu item's ContextDisplay. Items flagged IsDisplayNumber take
 * the path label for their Regularity and Regular values from PathLabelsMonitor. All other items
 * look up the (Regularity, Regular) pair in the label map the caller supplies.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UtilsLib;
using PRIRORA.DisplayUtils;

namespace GraphicsAssigner
{
    static class SoftKeyFunctionMenuItemExtensions
    {
        public static void UpdateContextDisplay(this SoftKeyFunctionMenuItem menuItem, Dictionary<Tuple<AssignerRegularity, int>, string> contextLabels)
        {
            PriroraAssert.Assert(menuItem != null);
            PriroraAssert.Assert(contextLabels != null);
            if (menuItem.IsDisplayNumber)
            {
                menuItem.ContextDisplay = PathLabelsMonitor.GetPathLabel(menuItem.Regularity,
                                                                              menuItem.Regular);
            }
            else
            {
                var key = Tuple.Create(menuItem.Regularity, menuItem.Regular);
                // A pair that is missing from the map sets an empty label rather than keeping the
                // previous one.
                menuItem.ContextDisplay = contextLabels.ContainsKey(key) ? contextLabels[key] : string.Empty;
            }
        }
    }
}
