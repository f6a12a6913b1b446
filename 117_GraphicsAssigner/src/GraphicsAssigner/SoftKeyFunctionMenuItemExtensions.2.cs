/*
 * Fills a soft-key menu item's context display: display-number items take their path label, and
 * other items look up their regularity and regular in the given dictionary.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace GraphicsAssigner
{
    using PRIRORA.UtilsLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.DisplayUtils;

    internal static class SoftKeyFunctionMenuItemExtensions
    {
        public static void UpdateContextDisplay (this SoftKeyFunctionMenuItem menuItem, Dictionary<Tuple<AssignerRegularity, int>, string> contextDisplays)
        {
            // Both arguments are asserted non-null before use.
            PriroraAssert.Assert(menuItem != null);
            PriroraAssert.Assert(contextDisplays != null);

            if (menuItem.IsDisplayNumber)
            {
                menuItem.ContextDisplay = PathLabelsMonitor.GetPathLabel (menuItem.Regularity, menuItem.Regular);
                return;
            }

            Tuple<AssignerRegularity, int> key = Tuple.Create (menuItem.Regularity, menuItem.Regular);
            // A missing key gives an empty string rather than an exception.
            menuItem.ContextDisplay = contextDisplays.ContainsKey (key) ? contextDisplays[key]: string.Empty;

        }
    }
}
