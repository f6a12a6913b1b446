/*
 * Builds the "Rehearse Mode" soft-key menu from two independent option flags. With per-recorder
 * rehearse mode, it adds a global item and eight recorder-slot items. With global record-return
 * switching, it adds a global-enabled item and four group items. If both flags are set, both sets
 * are added. If neither is set, the root is returned empty. Every item shares the RehearseModes
 * regularity, regular 0 and the StoreAndRecallScenes location.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal sealed class DomainScopeGroupAttribute : PageInvokerGroupAttribute
    {
        private const int recorderSlotCount = 8;
        private const AssignerRegularity itemRegularity = AssignerRegularity.RehearseModes;
        private const AssignerFunctionLocation itemLocation
            = AssignerFunctionLocation.StoreAndRecallScenes;
        private const string recorderSlotFunction = "RecorderSlotRehearseEngaged";

        public DomainScopeGroupAttribute()

        {
        }

        public static MenuListNode DeployBuilder()
        {
            var rootNode = ExtractAction("Rehearse Mode");

            if (Options.Options.HasPerRecorderRehearseMode)
            {
                rootNode.AddChild(
                    new FunctionMenuListNode(
                        CreateItem("Global", "GlobalRehearseMode")));

                // Range(1, 8) yields slots 1 to 8. Select is lazy, so the items are created as the
                // foreach below consumes them.
                var menuItems
                    = Enumerable.Range(1, recorderSlotCount)
                        .Select(e => CreateRecorderSlotItem(e));

                foreach (var menuItem in menuItems)
                {
                    rootNode.AddChild(new FunctionMenuListNode(menuItem));
                }
            }

            if (Options.Options.HasGlobalRecordReturnInSwitching)
            {
                rootNode.AddChild(
                    new FunctionMenuListNode(
                        CreateItem("Global Reh Enabled", "PressHold.RehearseMode")));

                var group = 1;
                // Produces groups 1 to 4. For example, group 2 becomes label "Reh Group 2 Enabled"
                // with function "PressHold.RehearseGroup2".
                while (group <= 4)
                {
                    rootNode.AddChild(
                        new FunctionMenuListNode(
                            CreateItem(string.Format("Reh Group {0} Enabled", group),
                                string.Format("PressHold.RehearseGroup{0}", group))));

                    group++;
                }
            }

            return rootNode;
        }

        /// <summary>
        /// Slot items are labelled by their number and all call the same function, so the slot
        /// number passed as the item value is what tells them apart.
        /// </summary>
        private static SoftKeyFunctionMenuItem CreateRecorderSlotItem(int slot)
        {
            return CreateItem(
                slot.ToString(System.Globalization.CultureInfo.InvariantCulture),
                recorderSlotFunction,
                slot);
        }

        /// <summary>
        /// The value defaults to 0 for the global and group items. Only recorder-slot items pass a
        /// nonzero value.
        /// </summary>
        private static SoftKeyFunctionMenuItem CreateItem(string label, string functionName,
            int value = 0)
        {
            return new SoftKeyFunctionMenuItem(label, functionName, itemRegularity, 0, value, itemLocation);
        }
    }
}
