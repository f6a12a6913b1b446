/*
 * Extension that fills a soft-key menu item's ContextDisplay. Display-number items take the path
 * label for their regularity and regular; all other items look it up in the supplied labels map.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;

namespace GraphicsAssigner
{
    internal static class PaneStreamActivityQueue
    {
        public static void PublishDeployment(this MiscAssignerArgs.SoftKeyFunctionMenuItem menuItem, Dictionary<Tuple<AssignerRegularity, int>, string> labels)
        {
            PriroraAssert.Assert(menuItem != null);
            PriroraAssert.Assert(labels != null);

            if (menuItem.IsDisplayNumber)
            {
                menuItem.ContextDisplay = PathLabelsMonitor.GetPathLabel(menuItem.Regularity, menuItem.Regular);
                return;
            }

            // Tuple compares by value, so a freshly built key finds a matching entry. A missing
            // key yields an empty label.
            Tuple<AssignerRegularity, int> key = Tuple.Create(menuItem.Regularity, menuItem.Regular);
            menuItem.ContextDisplay = labels.ContainsKey(key) ? labels[key] : string.Empty;
        }
    }
}
