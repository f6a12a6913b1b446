/*
 * Builds the "Rehearse Mode" menu node from Output-regularity soft-key items. Which items it adds
 * depends on two option flags, and if neither flag is set the node comes back with no children.
 */
using System;
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    /// <summary>
    /// Builds part of the menu that is not path regularity-dependent, but instead path-dependent.
    /// </summary>
    internal sealed class ImageInfoBuilderType : MenuProviderBuilderType
    {
        private const AssignerRegularity FunctionRegularity = AssignerRegularity.Output;
        private const AssignerFunctionLocation FunctionLocation = AssignerFunctionLocation.Outside;
        private const int RecorderCount = 8;
        private const string RecorderRehearseFunctionName = "RecorderSlotRehearseEngaged";


        /// <summary>
        /// The recorder number serves as both the display text and the instance. For example,
        /// recorder 3 gives an item shown as "3" with instance 3.
        /// </summary>
        private static SoftKeyFunctionMenuItem CreateRecorderRehearseItem(int recorderNumber)
        {
            var pathNumberString = recorderNumber.ToString(CultureInfo.InvariantCulture);

            return CreateOutputItem(pathNumberString, RecorderRehearseFunctionName, recorderNumber);
        }

        /// <summary>
        /// The regular is always 0. The instance defaults to 0 when no recorder number is given.
        /// </summary>
        private static SoftKeyFunctionMenuItem CreateOutputItem(string displayName, string functionName, int instance = 0)
        {
            return new SoftKeyFunctionMenuItem(displayName, functionName, FunctionRegularity, 0, instance, FunctionLocation, false, "", "");
        }

        public static MenuListNode CloneAddin()
        {
            // A new node is built on every call.
            var node = SortCondition("Rehearse Mode");

            if (Options.Options.HasPerRecorderRehearseMode)
            {
                // Unlike the other items in this node, the Global switch uses the Local location
                // instead of Outside.
                node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Global", "GlobalRehearseModeSwitch", FunctionRegularity,
                                                                                   0, 0, AssignerFunctionLocation.Local,
                                                                                   false, "", "")));

                // Range(1, RecorderCount) yields recorders 1 through 8, so this adds eight items
                // after Global.
                var recorderRehearseNodes = Enumerable.Range(1, RecorderCount)
                                                      .Select(CreateRecorderRehearseItem);

                foreach (var n in recorderRehearseNodes)
                {
                    node.AddChild(new FunctionMenuListNode(n));
                }
            }

            // This check is independent of the per-recorder one, so both sets of items can appear
            // together.
            if (Options.Options.HasGlobalRecordReturnInSwitching)
            {
                node.AddChild(
                              new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rehearse", "PressHold.RehearseMode",
                                                                                   FunctionRegularity, 0, 0,
                                                                                   FunctionLocation, false, "", "")));
            }

            return node;
        }
    }
}
