/*
 * Extension method that fills a soft-key menu item's ContextDisplay from a dictionary keyed by the
 * item's (Regularity, Regular) pair, falling back to an empty string when no entry matches.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace GraphicsAssigner
{
    static class AssemblySettings
    {
        public static void SplitReference(this SoftKeyFunctionMenuItem menuItem, Dictionary<Tuple<AssignerRegularity, int>, string> dictionary)
        {
            Tuple<AssignerRegularity,int> tuple = Tuple.Create(menuItem.Regularity,menuItem.Regular);

            menuItem.ContextDisplay = dictionary.ContainsKey(tuple) ? dictionary[tuple] : string.Empty;

        }
    }
}
