/*
 * Builds the rehearse mode menu tree from soft-key function items, with the content gated by two
 * option flags. DetachBitmap creates the root node and, when per-recorder rehearse is available,
 * adds a global switch item followed by one item per recorder slot. When global record return is
 * enabled it also adds a press-hold rehearse item. Slot items are made through
 * CreateRecorderSlotItem and CreateSoftKeyItem, which supply the shared regularity and location
 * constants.
 */
using System;
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using Options;
using PRIRORA.ViewModel.MenuLists;

namespace PRIRORA.ViewModel
{
    using PRIRORA.NetworkTypes.MiscAssignerArgs;

    internal sealed class ConfigListStubLoader : ClientLayoutStubLoader
    {
        private const AssignerRegularity RehearseRegularity = AssignerRegularity.TempModeHistory;

        private const AssignerFunctionLocation RehearseFunctionLocation = AssignerFunctionLocation.SoftKey2;

        public ConfigListStubLoader()
        {
        }

        /// <summary>
        /// Returns the whole rehearse mode menu
        /// </summary>
        public static MenuListNode DetachBitmap()
        {
            MenuListNode menu = AllocateCommand("Rehearse Mode");

            // When neither flag is set, the root is returned with no children.
            if (Options.Options.HasPerRecorderRehearseMode)
            {
                menu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Global", "GlobalRehearseModeSwitch",
                    AssignerRegularity.TempModeHistory, 0, 0, AssignerFunctionLocation.SoftKey5, false)));

                // Range(1, 8) yields the slots 1 to 8, so eight items labelled "1" to "8" are
                // added, and each one carries its own slot number.
                foreach (var functionMenu in Enumerable.Range(1, 8).Select(CreateRecorderSlotItem))
                {
                    menu.AddChild(new FunctionMenuListNode(functionMenu));
                }
            }

            if (Options.Options.HasGlobalRecordReturnInSwitching)
            {
                menu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rehearse", "PressHold.RehearseMode",
                    AssignerRegularity.TempModeHistory, 0, 0, AssignerFunctionLocation.SoftKey2, false)));
            }

            return menu;
        }

        private static SoftKeyFunctionMenuItem CreateRecorderSlotItem(int slot)
        {
            const string slotFunction = "RecorderSlotRehearseEngaged";

            // The invariant culture keeps the slot label the same whatever the current culture is.
            var slotName = slot.ToString(CultureInfo.InvariantCulture);

            return CreateSoftKeyItem(slotName, slotFunction, slot);
        }

        /// <summary>
        /// The regularity and location come from the class constants, so every item built here uses
        /// TempModeHistory and SoftKey2. The caller's number goes into the fifth argument, and it
        /// defaults to 0.
        /// </summary>
        private static SoftKeyFunctionMenuItem CreateSoftKeyItem(string displayName, string functionName, int regular = 0)
        {
            return new SoftKeyFunctionMenuItem(displayName, functionName,
                RehearseRegularity, 0, regular, RehearseFunctionLocation, false);
        }
    }
}
