/*
 * Builds the "Rehearse Mode" menu of soft-key functions from site options. SortImage creates the
 * node and appends up to two independent sets of items. The first is a global item plus one item
 * per recorder, added when per-recorder rehearse mode is enabled. The second is a global enable
 * item plus four group items, added when global record return in switching is enabled. Recorder
 * items are created through CreateRecorderItem, which delegates to CreateMenuItem.
 */
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.UIFramework;
using static PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    /// <summary>
    /// Compile rehearse mode options to the list.
    /// </summary>
    internal sealed class XmlFileFactoryConditionSet : FunctionCollectionConditionSet
    {
        /// <summary>
        /// Recorders 1 to 8 each get one item.
        /// </summary>
        private const int RecorderCount = 8;
        private const AssignerRegularity RehearseRegularity = AssignerRegularity.SoundProcessorValueActivity;
        private const AssignerFunctionLocation RehearseLocation = AssignerFunctionLocation.SiteOptions;
        private const string RecorderRehearseFunction = "RecorderSlotRehearseEngaged";

        public XmlFileFactoryConditionSet()
        {
        }

        public static MenuListNode SortImage()
        {
            var rehearseNode = AttachStub("Rehearse Mode");

            // When neither option is set, the node is returned with no children; when both are
            // set, the recorder items come first.
            if(Options.Options.HasPerRecorderRehearseMode)
            {
                // Global of recorders {1-n} 
                rehearseNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Global", "PressHold.GlobalRehearseMode", RehearseRegularity, 0, 0, RehearseLocation, false)));

                // recorders {1-n}
                foreach (var node in Enumerable.Range(1, RecorderCount).Select(CreateRecorderItem))
                {
                    rehearseNode.AddChild(new FunctionMenuListNode(node));
                }
            }

            if (Options.Options.HasGlobalRecordReturnInSwitching)
            {
               rehearseNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Global Reh Enabled", "PressHold.RehearseMode", RehearseRegularity, 0, 0, RehearseLocation, false)));

               // Produces labels "Reh Group 1 Enabled" to "Reh Group 4 Enabled" with functions
               // "PressHold.RehearseGroup1" to "PressHold.RehearseGroup4".
               for (var i = 1; i <= 4; i++)
               {
                   rehearseNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(string.Format("Reh Group {0} Enabled", i),
                        string.Format("PressHold.RehearseGroup{0}", i), RehearseRegularity, 0, 0, RehearseLocation, false)));
               }
            }


            return rehearseNode;
        }

        private static SoftKeyFunctionMenuItem CreateRecorderItem(int recorder)
        {
            // For example, recorder 3 gives label "3" and passes 3 as regular.
            return CreateMenuItem(recorder.ToString(CultureInfo.InvariantCulture), RecorderRehearseFunction, recorder);
        }

        private static SoftKeyFunctionMenuItem CreateMenuItem(string label, string function, int regular = 0)
        {
            // The value given as regular goes into the constructor's fifth argument, after a fixed
            // 0. The regularity and location here are the same values as the RehearseRegularity
            // and RehearseLocation constants.
            return new SoftKeyFunctionMenuItem(label, function, AssignerRegularity.SoundProcessorValueActivity, 0, regular, AssignerFunctionLocation.SiteOptions, false);
        }
    }
}
