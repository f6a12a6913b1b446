namespace GraphicsAssigner
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.AssignerLib;
    using PRIRORA.DisplayUtils;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.MiscAssignerArgs;
    using PRIRORA.UtilsLib;

    /// <summary>
    ///     Utilities.
    /// </summary>
    internal static class TreeNodeDesignerMethodTree
    {
        /// <summary>
        ///     Set context display for soft key.
        /// </summary>
        /// <param name="softKey">
        /// The soft key.
        /// </param>
        /// <param name="selectionLabels">The selection label dictionary</param>
        public static void PublishLine(this SoftKeyFunctionMenuItem softKey, Dictionary<Tuple<AssignerRegularity, int>, string> selectionLabels)
        {
            // Null arguments are only asserted; the code after them still dereferences them.
            PriroraAssert.Assert(softKey != null);
            PriroraAssert.Assert(selectionLabels != null);

            // Number keys skip the dictionary completely and take their label from the path label
            // for the key's regularity and regular.
            if (softKey.IsDisplayNumber)
            {
                // Number keys use path labels monitor for longer labels
                softKey.ContextDisplay = PathLabelsMonitor.GetPathLabel(softKey.Regularity, softKey.Regular);
                return;
            }

            // The key is the pair of regularity and regular, so each regular under a regularity
            // can carry its own label.
            var index = Tuple.Create(softKey.Regularity, softKey.Regular);
            // A key with no label gets an empty string, which clears any label left over from
            // earlier.
            softKey.ContextDisplay = selectionLabels.ContainsKey(index) ? selectionLabels[index] : string.Empty;
        }
    }
}
