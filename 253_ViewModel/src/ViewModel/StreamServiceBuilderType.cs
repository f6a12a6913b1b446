/*
 * Builds, on first request, a cached tree of assignable-function menu nodes rooted at a "Function
 * Select" branch, and rebuilds it after a scene list arrives. The FunctionSelectBranch getter
 * calls ClearNetwork only while _nextColor is null. ClearNetwork fills the root with setup
 * branches, some present only when an Options flag is set, plus the leaves that RegisterVector and
 * ClearEditor make from the two FunctionId fields. EditStore groups the incoming cue list into a
 * "Fire Scene" node held in _currentContainer and clears _nextColor, so the next read of
 * FunctionSelectBranch rebuilds the tree with that node under Automation. A tree built before any
 * EditStore call has no scene list.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal class StreamServiceBuilderType : MenuProviderBuilderType
    {
        /// <summary>
        /// Identifies the Surface Lock function; RegisterVector copies its name, regularity,
        /// regular and index into the menu item, so changing the constructor arguments here changes
        /// that leaf.
        /// </summary>
        readonly FunctionId _versionCache = new FunctionId("SurfaceLockSwitch",
           AssignerRegularity.LargeSwitch, 0, 0);
        /// <summary>
        /// Identifies the showfile save function used by the Save leaf that ClearEditor builds
        /// under Showfile.
        /// </summary>
        readonly FunctionId _filterLength = new FunctionId("ShowfileSaveSwitch",
           AssignerRegularity.Button, 0, 0);

        /// <summary>
        /// Number of cues per group in EditStore: cues 1 to 12 go in the first child of Fire Scene,
        /// 13 to 24 in the next, and so on.
        /// </summary>
        public const int lastAddress = 12;
        /// <summary>
        /// Cached root of the whole tree; null means it must be rebuilt, which is how EditStore
        /// forces the next FunctionSelectBranch read to pick up a new scene list.
        /// </summary>
        MenuListNode _nextColor;
        /// <summary>
        /// Fire Scene branch from the latest EditStore call; null until then, in which case the
        /// Automation branch is built without it.
        /// </summary>
        MenuListNode _currentContainer;

        public StreamServiceBuilderType()
        {
        }

        public MenuListNode FunctionSelectBranch
        {
            get
            {
                // The tree is made once and reused, so Options flags are read only at build time,
                // and a later change to them shows only after EditStore clears the cache.
                if (_nextColor == null)
                {
                    ClearNetwork();
                }
                return _nextColor;
            }
        }

        private void ClearNetwork()
        {
            // The root is assigned before any children are built, and each branch below is
            // attached to it in source order, which fixes the order of entries in the menu.
            _nextColor = SortCondition("Function Select");

            var lDebug = SortCondition("Solo Setup");
            lDebug.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("SIP",
                                                         "SoloInPlaceEnable",
                                                         AssignerRegularity.Button,
                                                         0, 0,
                                                         AssignerFunctionLocation.RotaryPanel, false, "", "")));
            // The fourth argument, which RegisterVector names Regular, is the only thing that
            // tells the two Additive Solo items apart: 1 for A and 2 for B, with the same function
            // name.
            lDebug.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo A",
                                                         "AdditiveSolo",
                                                         AssignerRegularity.SmallSwitch,
                                                         1, 0,
                                                         AssignerFunctionLocation.RotaryPanel, false, "", "")));
            lDebug.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo B",
                                                         "AdditiveSolo",
                                                         AssignerRegularity.SmallSwitch,
                                                         2, 0,
                                                         AssignerFunctionLocation.RotaryPanel, false, "", "")));
            _nextColor.AddChild(lDebug);

            var lDebuger = SortCondition("Tile Setup");
            lDebuger.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Follow Select",
                                                       "ScreenFollowSelectMode",
                                                       AssignerRegularity.LargeSwitch,
                                                       0, 0,
                                                       AssignerFunctionLocation.ThumbwheelPanel, false, "", "")));
            lDebuger.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Link Channel Control Tile",
                                                       "FocusLockMode",
                                                       AssignerRegularity.LargeSwitch,
                                                       0, 0,
                                                       AssignerFunctionLocation.ThumbwheelPanel, false, "", "")));
            lDebuger.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Lock To User Keys",
                                                       "KeypadLockMode",
                                                       AssignerRegularity.LargeSwitch,
                                                       0, 0,
                                                       AssignerFunctionLocation.ThumbwheelPanel, false, "", "")));
            // Path Label LCD is nested inside Tile Setup rather than the root; it is attached
            // after the three Tile Setup leaves, so it comes last there.
            var lLcd = SortCondition("Path Label LCD");
            lLcd.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Info",
                                                       "LcdShowTypeInfoSwitch",
                                                       AssignerRegularity.LargeSwitch,
                                                       0, 0,
                                                       AssignerFunctionLocation.ThumbwheelPanel, false, "", "")));
            lLcd.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Solo",
                                                       "LcdShowTypeSoloSwitch",
                                                       AssignerRegularity.LargeSwitch,
                                                       0, 0,
                                                       AssignerFunctionLocation.ThumbwheelPanel, false, "", "")));
            lDebuger.AddChild(lLcd);
            _nextColor.AddChild(lDebuger);

            // Kvm Setup exists only when the option reports a KVM card; otherwise the root simply
            // has one fewer branch and Follow Setup follows Tile Setup directly.
            if (Options.Options.HasKvmCard)
            {
                var lKvm = SortCondition("Kvm Setup");
                lKvm.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Kvm Lock Mode",
                                                           "KvmLockMode",
                                                           AssignerRegularity.LargeSwitch,
                                                           0, 0,
                                                           AssignerFunctionLocation.ThumbwheelPanel, false, "", "")));
                _nextColor.AddChild(lKvm);
            }

            var lFollow = SortCondition("Follow Setup");
            lFollow.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Follow Mode On/Off",
                                                          "FollowDetail",
                                                          AssignerRegularity.Toggle,
                                                          0, 0,
                                                          AssignerFunctionLocation.ThumbwheelPanel, false, "", "")));
            _nextColor.AddChild(lFollow);

            var lMidi = SortCondition("External Screen");
            // The function name depends on the IsLiveFamily option, so the same Overview entry
            // maps to different functions depending on that flag; the Automation entry below works
            // the same way.
            lMidi.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview",
                                                           Options.Options.IsLiveFamily ? "SelectOverview" : "SelectOverviewScreen",
                                                           AssignerRegularity.Button,
                                                           0, 0,
                                                           AssignerFunctionLocation.ThumbwheelPanel, false, "", "")));
            lMidi.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation",
                                                          Options.Options.IsLiveFamily ? "SelectAutomation" : "SelectAutomationScreen",
                                                           AssignerRegularity.Button,
                                                          0, 0,
                                                          AssignerFunctionLocation.ThumbwheelPanel, false, "", "")));
            _nextColor.AddChild(lMidi);

            // The branch returned by ImageInfoBuilderType.CloneAddin is placed between External
            // Screen and the Surface Lock leaf.
            _nextColor.AddChild(ImageInfoBuilderType.CloneAddin());

            _nextColor.AddChild(RegisterVector());

            var lEffects = SortCondition("Effects");
            var lLink = SortCondition("Tempo Link");
            // One Tap Tempo item per Pan regularity value, from its Min to its Max inclusive; the
            // loop value is both the label number and the fourth (Regular) argument, so i = 2
            // gives "Rack 2 Tap Tempo" with Regular 2.
            for (int i = AssignerRegularityHelper.Min(AssignerRegularity.Pan); i <= AssignerRegularityHelper.Max(AssignerRegularity.Pan); i++)
            {
                lLink.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rack " + i + " Tap Tempo",
                                                               "TapTempoFunction.TempoDelay",
                                                               AssignerRegularity.Pan,
                                                               i,
                                                               0,
                                                               AssignerFunctionLocation.ThumbwheelPanel, false, "","")));
            }
            lEffects.AddChild(lLink);

            if (Options.Options.HasLoudnessMeters)
            {
                var lMeters = SortCondition("Loudness Meters");
                // Each pair gives a display name and a function name; all three items pass the
                // "Loudness Meters" group string in the eighth argument, unlike the other items in
                // this method, which pass an empty one.
                foreach (var call in new[]{new OutlineBuilderType<string, string>("Global Start", "LoudnessMeterGlobalStart"),
                                         new OutlineBuilderType<string, string>("Global Stop", "LoudnessMeterGlobalStop"),
                                         new OutlineBuilderType<string, string>("Global Reset", "LoudnessMeterGlobalReset.PressHold") })
                {

                    lMeters.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(call.DisplayName,
                                                           call.FnName,
                                                           AssignerRegularity.Button,
                                                           0, 0,
                                                           AssignerFunctionLocation.RotaryPanel,
                                                           false, "Loudness Meters", "")));
                }
                lEffects.AddChild(lMeters);
            }

            _nextColor.AddChild(lEffects);


            {
                var lAutomation = SortCondition("Automation");
                _nextColor.AddChild(lAutomation);
                // Fire Scene goes first in Automation when present; it is the node built by
                // EditStore, so its contents reflect the cue list of the last call.
                if (_currentContainer != null)
                    lAutomation.AddChild(_currentContainer);
                lAutomation.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Scene Name",
                                                               "RenameScene",
                                                               AssignerRegularity.Button,
                                                               0, 0,
                                                               AssignerFunctionLocation.ThumbwheelPanel, false, "", "")));
                lAutomation.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Group Mode",
                                                               "AutomationGroupMode",
                                                               AssignerRegularity.Button,
                                                               0, 0,
                                                               AssignerFunctionLocation.ThumbwheelPanel, false, "", "")));

                {
                    // Although nested inside the Automation block, Showfile and Channel Name are
                    // added to the root, not to Automation; the braces only limit variable scope.
                    var lEdits = SortCondition("Showfile");
                    _nextColor.AddChild(lEdits);

                    // Save comes before Save As in the Showfile branch.
                    lEdits.AddChild(ClearEditor());
                    lEdits.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save As",
                                                                   "ShowfileSaveAs",
                                                                   AssignerRegularity.Button, 
                                                                   0, 0,
                                                                   AssignerFunctionLocation.ThumbwheelPanel, false, "", "")));

                    if (Options.Options.HasChannelNameOptionSetting)
                    {
                        var lNames = SortCondition("Channel Name");
                        _nextColor.AddChild(lNames);
                        // Only options in use get an item, and None is skipped; each item's last
                        // argument is the option's description, passed as its summary text.
                        foreach (var option in ChannelNameOptionHelper.GetOptionsInUse())
                        {
                            if (option != ChannelNameOption.None)
                            {
                                lNames.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(ChannelNameOptionHelper.GetSoftKeyFunctionMenuItemName(option),
                                                                               ChannelNameOptionHelper.GetSettingFunctionName(option),
                                                                               AssignerRegularity.LargeSwitch,
                                                                               0, 0,
                                                                               AssignerFunctionLocation.RotaryPanel, false, "", option.ToDescription())));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the Surface Lock leaf from _versionCache's fields; a new node is created on each
        /// call, so each rebuild of the tree gets its own instance.
        /// </summary>
        private MenuListNode RegisterVector()
        {
            SoftKeyFunctionMenuItem lAdjust = new SoftKeyFunctionMenuItem(
                Name: "Surface Lock",
                FunctionName: _versionCache.Name,
                Regularity: _versionCache.Regularity,
                Regular: _versionCache.Regular,
                Index: _versionCache.Index,
                PanelLocation: AssignerFunctionLocation.ThumbwheelPanel, IsLocked: false, GroupString: "",  SummaryText: "");

            MenuListNode lBase = new FunctionMenuListNode(lAdjust);
            return lBase;
        }

        /// <summary>
        /// Builds the Showfile Save leaf the same way from _filterLength, also as a new node per
        /// call.
        /// </summary>
        MenuListNode ClearEditor()
        {
            SoftKeyFunctionMenuItem load = new SoftKeyFunctionMenuItem(
                Name: "Save",
                FunctionName: _filterLength.Name,
                Regularity: _filterLength.Regularity,
                Regular: _filterLength.Regular,
                Index: _filterLength.Index,
                PanelLocation: AssignerFunctionLocation.ThumbwheelPanel, IsLocked: false, GroupString: "", SummaryText: "");

            MenuListNode lBase = new FunctionMenuListNode(load);
            return lBase;
        }

         /// <summary>
         /// Replaces the scene list from the event's CueList and clears the cached root so the next
         /// FunctionSelectBranch read rebuilds the tree around it. An empty list still leaves a
         /// non-null, childless Fire Scene node, which is then added to Automation.
         /// </summary>
         public void EditStore(CueNavigatorValueEventArgs parentName)
        {
            _nextColor = null;
            _currentContainer = SortCondition("Fire Scene");
            // Steps through the list in chunks of lastAddress. For 15 cues: i = 0 gives min 1, max
            // 12, clamp 12; i = 12 gives min 13, max 24, clamp 15, so the second group holds cues
            // 13 to 15.
            for (int i = 0; i < parentName.CueList.Count; i+=lastAddress)
            {
                int max = (i + lastAddress);
                int min = (i + 1);
                int clamp = (parentName.CueList.Count > max ? max : parentName.CueList.Count);
                // The label uses max, not clamp, so in the 15-cue example the second group is
                // labelled "13-24".
                var builder = SortCondition(min + "-" + max);
                for (int j = min; j <= clamp; j++)
                {
                    // j counts from 1 for the label, so the list is read at j - 1; the cue's
                    // RoutingId becomes the fourth (Regular) argument and its scene name also
                    // fills the group string slot.
                    var sceneName = parentName.CueList[j - 1].SceneName;
                    builder.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(j + ":" + sceneName,
                                                                   "FireScene",
                                                                   AssignerRegularity.SceneList, 
                                                                   parentName.CueList[j - 1].RoutingId, 0,
                                                                   AssignerFunctionLocation.ThumbwheelPanel, false, sceneName, "")));
                }
                _currentContainer.AddChild(builder);
            } 
        }
    }
}
