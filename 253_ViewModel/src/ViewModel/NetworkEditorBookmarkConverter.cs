/*
 * Builds the Quick Controls menu tree of soft-key function items and keeps one copy per instance.
 * ReducePackage takes the instance lock and, on its first call only, stores the result of the
 * static LoadIcon in childLock, so later calls return that same tree. LoadIcon reads the static
 * label-to-function dictionaries below: each nested group becomes a named branch of leaf items,
 * flat entries become leaves directly under Routing or Processing, and a Path Events item is added
 * last when that option is on.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using ViewModel.AssignerUIUtils;

namespace ViewModel {
    internal sealed class NetworkEditorBookmarkConverter : ContextFactoryBookmarkConverter {
        public NetworkEditorBookmarkConverter() {
        }
        /// <summary>
        /// The lock makes the null check and the assignment a single step, so two threads calling
        /// at once cannot both see null and hand out different trees.
        /// </summary>
        public MenuListNode ReducePackage() {
            lock (userDataSet) {
                if (childLock == null)
                    childLock = LoadIcon();
                return childLock;
            }
        }

        private static MenuListNode LoadIcon() {
            var quickControls = PublishAssembly("Quick Controls");
            var quickRoute = PublishAssembly("Routing");
            // Each Routing subgroup, such as Input, becomes a branch whose leaves come from its
            // inner dictionary, for example Mic Gain mapped to SelectInputAndMicGain; the flat
            // fontInitialized entries are then added as direct children of Routing.
            foreach (var routeSubgroup in firstOptions) {
                var branch = PublishAssembly(routeSubgroup.Key);
                // Every leaf in this method uses the same fixed arguments (StereoFourUp, two
                // zeros, MasterAssignRow, false and three nulls), so items differ only in label
                // and function id.
                foreach (var quickItem in routeSubgroup.Value)
                    branch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        quickItem.Key, quickItem.Value, AssignerRegularity.StereoFourUp, 0, 0, AssignerFunctionLocation.MasterAssignRow, false, null, null, null)));
                quickRoute.AddChild(branch);
            }
            foreach (var quickItem in fontInitialized)
                quickRoute.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    quickItem.Key, quickItem.Value, AssignerRegularity.StereoFourUp, 0, 0, AssignerFunctionLocation.MasterAssignRow, false, null, null, null)));
            quickControls.AddChild(quickRoute);

            var quickProcess = PublishAssembly("Processing");
            // optionsMap starts empty, so unless entries are added this loop adds no subgroups and
            // Processing holds only the logHandle leaves.
            foreach (var processSubgroup in optionsMap) {
                var branch = PublishAssembly(processSubgroup.Key);
                foreach (var quickItem in processSubgroup.Value)
                    branch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        quickItem.Key, quickItem.Value, AssignerRegularity.StereoFourUp, 0, 0, AssignerFunctionLocation.MasterAssignRow, false, null, null, null)));
                quickProcess.AddChild(branch);
            }
            foreach (var quickItem in logHandle)
                quickProcess.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    quickItem.Key, quickItem.Value, AssignerRegularity.StereoFourUp, 0, 0, AssignerFunctionLocation.MasterAssignRow, false, null, null, null)));
            quickControls.AddChild(quickProcess);

            // The option is read when the tree is built, so changing it later does not add or
            // remove this item from a tree that is already cached.
            if (Options.Options.HasPathEvents)
                quickControls.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Path Event Controls", "SelectPathEvents", AssignerRegularity.StereoFourUp, 0, 0, AssignerFunctionLocation.MasterAssignRow, false, null, null, null)));

            return quickControls;
        }

        private readonly object userDataSet = new object();
        private MenuListNode childLock;

        private static readonly Dictionary<string, string> fontInitialized =
            new Dictionary<string, string> {
                { "Mute Groups", "SelectMG" },
                { "VCA", "SelectVCA" },
                { "Master", "SelectMaster" },
                { "Stem", "SelectStem" },
                { "Aux", "SelectAux" }
            };
        /// <summary>
        /// The Input label is chosen from IsBroadcastFamily once, when the static fields are
        /// initialised, not on each build.
        /// </summary>
        private static readonly Dictionary<string, string> sessionCache
            = new Dictionary<string, string> {
                    { Options.Options.IsBroadcastFamily ? "Input Pages" : "Input", "SelectInput" },
                    { "Mic Gain", "SelectInputAndMicGain" }
        };
        private static readonly Dictionary<string, string> cancelLength
            = new Dictionary<string, string> { { "Fader/TB", "SelectFader" }, { "Talkback", "SelectFaderAndTalkback" } };
        /// <summary>
        /// Static initialisers run in textual order, so sessionCache and cancelLength must stay
        /// declared above this field; moving them below would put null values into firstOptions and
        /// make LoadIcon fail when it iterates them.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> firstOptions = new Dictionary<string, Dictionary<string, string>> {
            { "Input", sessionCache },
            { "Fader/TB", cancelLength }
        };
        private static readonly Dictionary<string, string> logHandle
            = new Dictionary<string, string> {
            { "EQ", "SelectEQ" },
            { "Dynamics", "SelectDynamics" },
            { "Pan", "SelectPanner" },
            { "Time", "SelectAllPassDelay" },
            { "Insert A", "SelectInsertA" },
            { "Insert B", "SelectInsertB" },
            { "Config", "SelectConfig" }
        };
        private static readonly Dictionary<string, Dictionary<string, string>> optionsMap
            = new Dictionary<string, Dictionary<string, string>>();
    }
}
