/*
 * Builds the "Rehearse Mode" soft-key menu in one of two layouts, chosen by the
 * HasLegacyRehearseModeNames option. The legacy layout is a "Global" item plus eight numbered slot
 * items made through SplitPartition and SortPackage. The other layout is a "Global Reh Enabled"
 * item plus eight group items whose titles include names from RehearseModeGroupNamesMonitor.
 */
using System;
using System.Globalization;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.Routing;

namespace ViewModel
{
    internal sealed class ActionConverterViewOptions : XmlFileViewOptions
    {
        private const int optionsInitialized = 8;
        private const AssignerRegularity generatorHandle = AssignerRegularity.RehearseMode;
        private const AssignerFunctionLocation categoryHeader = AssignerFunctionLocation.Rehearse;

        public ActionConverterViewOptions() { }

        public static MenuListNode UnregisterEmulator()
        {
            MenuListNode e = SaveClient("Rehearse Mode");

            if (Options.Options.HasLegacyRehearseModeNames)
            {
                e.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Global", "PressHold.GlobalRehearseMode")));
                // Slots 1 to 8 become items titled "1" to "8". All of them call the same function
                // and differ only in the slot number that SortPackage passes on.
                foreach (SoftKeyFunctionMenuItem n in Enumerable.Range(1, 8).Select(SplitPartition))
                {
                    e.AddChild(new FunctionMenuListNode(n));
                }
            }
            else
            {
                e.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Global Reh Enabled", "PressHold.RehearseMode")));
                for (int o = 1; o <= 8; o++)
                {
                    // The group number o runs from 1 to 8. For o = 3 the item reads "Reh Group 3:
                    // " followed by the fetched name, and it calls "PressHold.RehearseGroup3".
                    string s = RehearseModeGroupNamesMonitor.GetRehearseModeGroupName(o, 12);
                    e.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(string.Format("Reh Group {0}: {1}", o, s), string.Format("PressHold.RehearseGroup{0}", o))));
                }
            }

            PriroraAssert.Assert(e != null, "rehearseModeNode is null.");
            return e;
        }

        private static SoftKeyFunctionMenuItem SplitPartition(int nameToken)
        {
            // Invariant culture keeps the title as plain digits whatever the UI culture is.
            return SortPackage(nameToken.ToString(CultureInfo.InvariantCulture), "PressHold.RecorderSlotRehearseEngaged", nameToken);
        }

        private static SoftKeyFunctionMenuItem SortPackage(string nameToken, string reasonCount, int syncObjectLength = 0)
        {
            PriroraAssert.Assert(nameToken != null, "displayName is null.");
            PriroraAssert.Assert(reasonCount != null, "functionName is null.");
            // The slot number goes in the fifth argument while the fourth stays 0. Every item
            // shares the class constants for regularity and location.
            return new SoftKeyFunctionMenuItem(nameToken, reasonCount, generatorHandle, 0, syncObjectLength, categoryHeader);
        }
    }
}
