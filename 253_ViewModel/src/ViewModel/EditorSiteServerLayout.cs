/*
 * Builds a tree of soft key menu nodes for console functions and caches its root, grouped into
 * Solo, Tile, Follow, External Screen, Effects, Automation and Showfile submenus. The tree is
 * built lazily on the first read of FunctionSelectBranch and reused after that. DisableActivator
 * drops the cached tree and builds a paged Fire Scene submenu from a cue list. The next read of
 * FunctionSelectBranch rebuilds the tree and puts that Fire Scene submenu under Automation. Until
 * DisableActivator has run once, Automation has no Fire Scene entry.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.SoftKeys;

namespace ViewModel {

    /// <summary>
    /// Builds a menu for the console functions
    /// </summary>
    class EditorSiteServerLayout : TeltanexSerializerServerLayout {
        /// <summary>
        /// Fixed function identities read by CreateSurfaceLockNode and CreateShowfileSaveNode.
        /// Their Name, Regularity, Regular and Index are copied into the menu items those methods
        /// build.
        /// </summary>
        private readonly FunctionId surfaceLockFunction = new FunctionId("SurfaceLockSwitch", AssignerRegularity.Param, 0, 0);
        private readonly FunctionId showfileSaveFunction = new FunctionId("ShowfileSaveSwitch", AssignerRegularity.Global, 0, 0);

        /// <summary>
        /// Number of scenes on each page of the Fire Scene menu.
        /// </summary>
        public const int idCollection = 12;
        /// <summary>
        /// Cached root of the menu tree. Null means the next read of FunctionSelectBranch rebuilds
        /// it, and DisableActivator sets it back to null.
        /// </summary>
        private SoftKeyFunctionMenuNode functionSelectBranch;
        /// <summary>
        /// Null until DisableActivator first runs. When it is set, BuildFunctionSelectBranch
        /// attaches it under Automation.
        /// </summary>
        private SoftKeyFunctionMenuNode fireSceneBranch;

        /// <summary>
        /// Gets the menu item related to the console functions
        /// </summary>
        /// <value>The children of the menu item.</value>
        public SoftKeyFunctionMenuNode FunctionSelectBranch {
            get {
                // Lazy build, so the tree is built only once until DisableActivator clears the
                // cache.
                if (functionSelectBranch == null)
                    BuildFunctionSelectBranch();

                return functionSelectBranch;
            }
        }
        /// <summary>
        /// Fills functionSelectBranch in place. Children are added in the order of the AddChild
        /// calls here, so moving a block changes where its submenu sits among its siblings.
        /// </summary>
        private void BuildFunctionSelectBranch() {
            functionSelectBranch = FormatDialog("Function Select");

            SoftKeyFunctionMenuNode soloSetup = FormatDialog("Solo Setup");
            soloSetup.AddChild(new SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("SIP", "SoloInPlaceEnable", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.AutomationCue, false)));
            soloSetup.AddChild(new SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Additive Solo A", "AdditiveSolo", AssignerRegularity.Fader, 1, 0, AssignerFunctionLocation.AutomationCue, false)));
            soloSetup.AddChild(new SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Additive Solo B", "AdditiveSolo", AssignerRegularity.Fader, 2, 0, AssignerFunctionLocation.AutomationCue, false)));
            functionSelectBranch.AddChild(soloSetup);

            SoftKeyFunctionMenuNode tileSetup = FormatDialog("Tile Setup");
            SoftKeyFunctionMenuNode faderTiles = FormatDialog("Fader Tiles");
            faderTiles.AddChild(new SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Screen Follow Select", "ScreenFollowSelectMode", AssignerRegularity.Param, 0, 0, AssignerFunctionLocation.Surface, false)));
            tileSetup.AddChild(faderTiles);

            SoftKeyFunctionMenuNode focusFaderLock = FormatDialog("Focus Fader Lock");
            focusFaderLock.AddChild(new SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Link Channel Control Tile", "FocusLockMode", AssignerRegularity.Param, 0, 0, AssignerFunctionLocation.Surface, false)));
            tileSetup.AddChild(focusFaderLock);

            SoftKeyFunctionMenuNode keypad = FormatDialog("Keypad");
            keypad.AddChild(new SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Lock To User Keys", "KeypadLockMode", AssignerRegularity.Param, 0, 0, AssignerFunctionLocation.Surface, false)));
            tileSetup.AddChild(keypad);

            SoftKeyFunctionMenuNode pathLabelLcd = FormatDialog("Path Label LCD");
            pathLabelLcd.AddChild(new SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Show Info", "LcdShowTypeInfoSwitch", AssignerRegularity.Param, 0, 0, AssignerFunctionLocation.Surface, false)));
            pathLabelLcd.AddChild(new SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Show Solo", "LcdShowTypeSoloSwitch", AssignerRegularity.Param, 0, 0, AssignerFunctionLocation.Surface, false)));
            tileSetup.AddChild(pathLabelLcd);
            functionSelectBranch.AddChild(tileSetup);

            SoftKeyFunctionMenuNode followSetup = FormatDialog("Follow Setup");
            followSetup.AddChild(new SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Follow Mode On/Off", "FollowDetail", AssignerRegularity.FollowList, 0, 0, AssignerFunctionLocation.Surface, false)));
            functionSelectBranch.AddChild(followSetup);

            SoftKeyFunctionMenuNode externalScreen = FormatDialog("External Screen");
            externalScreen.AddChild(new SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Overview", "SelectOverviewScreen", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Surface, false)));
            externalScreen.AddChild(new SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Automation", "SelectAutomationScreen", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Surface, false)));
            functionSelectBranch.AddChild(externalScreen);

            // Both of these nodes come from helpers rather than from FormatDialog plus literal
            // items. CreateSurfaceLockNode reads its identity from surfaceLockFunction.
            functionSelectBranch.AddChild(PaneHelperServerLayout.CheckIcon());
            functionSelectBranch.AddChild(CreateSurfaceLockNode());

            SoftKeyFunctionMenuNode effects = FormatDialog("Effects");
            SoftKeyFunctionMenuNode tempoLink = FormatDialog("Tempo Link");

            // Adds one Tap Tempo item per rack index, from the minimum to the maximum of the
            // TapTempoFunction regularity, both ends included. The rack number is passed as the
            // Regular argument. For example, a range of 1 to 4 gives "Rack 1 Tap Tempo" through
            // "Rack 4 Tap Tempo".
            for (int rack = AssignerRegularityHelper.Min(AssignerRegularity.TapTempoFunction); rack <= AssignerRegularityHelper.Max(AssignerRegularity.TapTempoFunction); rack++) {
                tempoLink.AddChild(new SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Rack " + rack + " Tap Tempo", "TapTempoFunction.TempoDelay", AssignerRegularity.TapTempoFunction, rack, 0, AssignerFunctionLocation.Surface, false)));
            }
            effects.AddChild(tempoLink);
            functionSelectBranch.AddChild(effects);

            SoftKeyFunctionMenuNode automation = FormatDialog("Automation");
            functionSelectBranch.AddChild(automation);
            // Skipped when no cue list has reached DisableActivator yet. In that case Automation
            // holds only Scene Name and Group Mode.
            if (fireSceneBranch != null)
                automation.AddChild(fireSceneBranch);
            automation.AddChild(new SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Scene Name", "RenameScene", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Surface, false)));
            automation.AddChild(new SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Group Mode", "AutomationGroupMode", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Surface, false)));

            SoftKeyFunctionMenuNode showfile = FormatDialog("Showfile");
            functionSelectBranch.AddChild(showfile);
            // The Save entry takes its identity from showfileSaveFunction, while Save As uses a
            // literal function name.
            showfile.AddChild(CreateShowfileSaveNode());
            showfile.AddChild(new SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Save As", "ShowfileSaveAs", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Surface, false)));
        }
        private SoftKeyFunctionMenuNode CreateSurfaceLockNode() {
            MiscAssignerArgs.SoftKeyFunctionMenuItem item = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Surface Lock", surfaceLockFunction.Name, surfaceLockFunction.Regularity, surfaceLockFunction.Regular, surfaceLockFunction.Index, AssignerFunctionLocation.Surface, false);
            return new SoftKeyFunctionMenuNode(item);
        }
        private SoftKeyFunctionMenuNode CreateShowfileSaveNode() {
            MiscAssignerArgs.SoftKeyFunctionMenuItem item = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Save",
            showfileSaveFunction.Name,
            showfileSaveFunction.Regularity,
            showfileSaveFunction.Regular,
            showfileSaveFunction.Index,
            AssignerFunctionLocation.Surface,
                false);

            return new SoftKeyFunctionMenuNode(item);
        }

        /// <summary>
        /// Call this whenever the cue list changes. It discards the cached tree so the next
        /// FunctionSelectBranch read rebuilds it with the new Fire Scene pages. An empty cue list
        /// still produces a Fire Scene node, but with no pages.
        /// </summary>
        public void DisableActivator(CueNavigatorValueEventArgs args) {
            // Without clearing the cache, the old tree would keep pointing at the previous Fire
            // Scene node and the new pages would never appear.
            functionSelectBranch = null;
            fireSceneBranch = FormatDialog("Fire Scene");

            // Pages cues in groups of idCollection. With 30 cues and a page size of 12, start
            // takes the values 0, 12 and 24. The first cue on each page is then 1, 13 and 25, and
            // the last is 12, 24 and 30.
            for (int start = 0; start < args.CueList.Count; start += idCollection) {
                int end = start + idCollection;
                int first = (start + 1);
                int last = 0;

                // Clamps the last cue to the list size so a partial final page does not index past
                // the end.
                if (args.CueList.Count > end)
                    last = end;
                else
                    last = args.CueList.Count;

                // The name uses end rather than last. With 30 cues, the third page is named
                // "25-36" even though it lists only cues 25 to 30.
                string pageName = first + "-" + end;
                SoftKeyFunctionMenuNode page = FormatDialog(pageName);

                // The cue numbers are 1-based, so the list is read at cue - 1. Cue 3 with scene
                // name "Intro" gets the label "3:Intro". The cue's RoutingId is passed as Regular,
                // the same value used as the CueNavigatorItem label key, and the bare scene name
                // is passed as the last argument.
                for (int cue = first; cue <= last; cue++) {
                    string sceneName = args.CueList[cue - 1].SceneName;
                    string label = cue + ":" + sceneName;
                    page.AddChild(new SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem(label, "FireScene", AssignerRegularity.CueNavigatorItem, args.CueList[cue - 1].RoutingId, 0, AssignerFunctionLocation.Surface, false, sceneName)));
                }
                fireSceneBranch.AddChild(page);
            }
        }
    }
}
