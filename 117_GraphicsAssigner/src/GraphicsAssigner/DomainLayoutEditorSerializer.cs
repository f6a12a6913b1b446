using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace GraphicsAssigner
{
    /// <summary>
    /// Performs the mapping of database index ==> ContextDisplay for a soft key group
    /// </summary>
    internal static class DomainLayoutEditorSerializer
    {

        /// <summary>
        /// Sets the display label of a menu item from its regularity and regular index
        /// </summary>
        /// <param name="item">Menu item to label</param>
        /// <param name="labels">Display labels by regularity and regular index</param>
        public static void ChangeProcess(this SoftKeyFunctionMenuItem item, Dictionary<Tuple<AssignerRegularity, int>, string> labels)
        {
            PriroraAssert.Assert(item != null);
            PriroraAssert.Assert(labels != null);

            // Numbered items take the path label and ignore the labels dictionary entirely.
            if (item.IsDisplayNumber)
            {
                item.ContextDisplay = PathLabelsMonitor.GetPathLabel(item.Regularity, item.Regular);
            }
            else
            {
                // The lookup key is the regularity and regular pair; an item with no entry gets an
                // empty label, never null.
                var key = System.Tuple.Create<AssignerRegularity, int>(item.Regularity, item.Regular);
                item.ContextDisplay = labels.ContainsKey(key) ?
                     labels[key] : string.Empty;
            }
        }
    }
}
