using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;

namespace GraphicsAssigner
{
    /// <summary>
    ///     Static that process the ICON display codes into ICON display text.
    /// </summary>
    internal static class ControlMemoryResolver
    {
        /// <summary>
        ///     Processes the display codes and resolves them into a DisplayText
        /// </summary>
        public static void ProcessIcon(this SoftKeyFunctionMenuItem menuItem, Dictionary<Tuple<AssignerRegularity, int>, string> iconTexts)
        {
            // Both arguments must be non-null; asserts fire before any field is written.
            PriroraAssert.Assert(menuItem != null);
            PriroraAssert.Assert(iconTexts != null);

            if (menuItem.IsDisplayNumber)
            {
                // Numbered items take their text from the path label and ignore the icon table
                // entirely.
                menuItem.ContextDisplay =
                    PathLabelsMonitor.GetPathLabel(menuItem.Regularity, menuItem.Regular);
                return;
            }

            var tuple = Tuple.Create(menuItem.Regularity, menuItem.Regular);
            // A missing key yields an empty string rather than an exception.
            menuItem.ContextDisplay = iconTexts.ContainsKey(tuple) ? iconTexts[tuple] : string.Empty;
        }
    }
}
