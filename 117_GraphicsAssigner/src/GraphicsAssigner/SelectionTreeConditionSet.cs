/*
 * Extension method that sets a menu item's context text. Items that show a number take the path
 * label for their regularity and regular. Other items look that pair up in labels and get an empty
 * string when it is absent.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    // Fills in the context text of soft key menu items
    internal static class SelectionTreeConditionSet
    {
        public static void HideEmulator(this SoftKeyFunctionMenuItem menuItem, Dictionary<Tuple<AssignerRegularity, int>, string> labels)
        {
            PriroraAssert.Assert(menuItem != null);
            PriroraAssert.Assert(labels != null);
            if (menuItem.IsDisplayNumber)
            {
                menuItem.ContextDisplay = PathLabelsMonitor.GetPathLabel(
                    menuItem.Regularity, menuItem.Regular);
            }
            else
            {
                var key = Tuple.Create(menuItem.Regularity, menuItem.Regular);
                // The key matches on both regularity and regular. For example, a labels map with
                // no entry for that pair leaves the context empty.
                menuItem.ContextDisplay = labels.ContainsKey(key) ? labels[key] : string.Empty;
            }
        }
    }
}
