/*
 * Builds the "Function Select" soft-key menu tree the first time it is read and caches it. The
 * tree has branches for solo, tiles, follow, external screen, effects tempo link, automation and
 * showfile functions. FunctionSelectBranch calls RebuildMethod only while the cached root is null.
 * GenerateSymbol clears that cache and builds a "Fire Scene" branch from a cue list, which the
 * next rebuild places under Automation. Scene entries therefore appear only if GenerateSymbol runs
 * before the branch is read; otherwise Automation lacks them until GenerateSymbol is called.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace ViewModel
{
    internal class FunctionTreePaneSite : AssemblyContextPaneSite
    {
        /// <summary>
        /// Number of cues per Fire Scene sub-branch; GenerateSymbol walks the cue list in chunks of
        /// this size.
        /// </summary>
        public const int reasonPosition = 12;

        /// <summary>
        /// Cached root of the menu tree; null means the next read of FunctionSelectBranch rebuilds
        /// it through RebuildMethod.
        /// </summary>
        private MiscAssignerArgs.SoftKeyFunctionMenuNode idInitialized;
        /// <summary>
        /// Function descriptor whose name, regularity and two numeric fields ChangeDrive copies
        /// into the "Surface Lock" leaf.
        /// </summary>
        private readonly FunctionId urlList = new FunctionId("SurfaceLockSwitch", AssignerRegularity.BipolarMto1M, 0, 0);
        /// <summary>
        /// Function descriptor whose fields SplitControl copies into the showfile "Save" leaf.
        /// </summary>
        private readonly FunctionId colorInstance = new FunctionId("ShowfileSaveSwitch", AssignerRegularity.Unipolar0to1, 0, 0);
        /// <summary>
        /// "Fire Scene" branch built by GenerateSymbol; while it is null, RebuildMethod leaves it
        /// out of the Automation branch.
        /// </summary>
        private MiscAssignerArgs.SoftKeyFunctionMenuNode addressAvailable;

        public MiscAssignerArgs.SoftKeyFunctionMenuNode FunctionSelectBranch
        {
            get
            {
                // The tree is built lazily, so the first read pays the construction cost and later
                // reads reuse the same root until GenerateSymbol clears it.
                if (idInitialized == null)
                    RebuildMethod();
                return idInitialized;
            }
        }

        /// <summary>
        /// Replaces the cached root with a fresh tree each time it runs, using DisableBookmark to
        /// create each labelled branch node and adding leaves made from menu items.
        /// </summary>
        private void RebuildMethod()
        {
            idInitialized = DisableBookmark("Function Select");

            var strSoloSetup = AssemblyContextPaneSite.DisableBookmark("Solo Setup");
            // The Solo Setup leaves use the Touchscreen location, while every other leaf built
            // here uses SoftKeyDetail.
            strSoloSetup.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("SIP", "SoloInPlaceEnable", AssignerRegularity.Unipolar0to1, 0, 0, AssignerFunctionLocation.Touchscreen, false, "")));
            // The two AdditiveSolo entries share a function name and differ only in the fourth
            // argument, 1 for A and 2 for B.
            strSoloSetup.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Additive Solo A", "AdditiveSolo", AssignerRegularity.UnipolarSet, 1, 0, AssignerFunctionLocation.Touchscreen, false, "")));
            strSoloSetup.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Additive Solo B", "AdditiveSolo", AssignerRegularity.UnipolarSet, 2, 0, AssignerFunctionLocation.Touchscreen, false, "")));
            idInitialized.AddChild(strSoloSetup);

            var strTileSetup = DisableBookmark("Tile Setup");
            var strFaderTile = AssemblyContextPaneSite.DisableBookmark("Fader Tiles");
            strFaderTile.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Screen Follow Select", "ScreenFollowSelectMode", AssignerRegularity.BipolarMto1M, 0, 0, AssignerFunctionLocation.SoftKeyDetail, false, "")));
            strTileSetup.AddChild(strFaderTile);
            var strFocusFaderLock = AssemblyContextPaneSite.DisableBookmark("Focus Fader Lock");
            strFocusFaderLock.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Link Channel Control Tile", "FocusLockMode", AssignerRegularity.BipolarMto1M, 0, 0, AssignerFunctionLocation.SoftKeyDetail, false, "")));
            strTileSetup.AddChild(strFocusFaderLock);
            var strKeypad = DisableBookmark("Keypad");
            strKeypad.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Lock To User Keys", "KeypadLockMode", AssignerRegularity.BipolarMto1M, 0, 0, AssignerFunctionLocation.SoftKeyDetail, false, "")));
            strTileSetup.AddChild(strKeypad);
            var strPathLabel = DisableBookmark("Path Label LCD");
            strPathLabel.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Show Info", "LcdShowTypeInfoSwitch", AssignerRegularity.BipolarMto1M, 0, 0, AssignerFunctionLocation.SoftKeyDetail, false, "")));
            strPathLabel.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Show Solo", "LcdShowTypeSoloSwitch", AssignerRegularity.BipolarMto1M, 0, 0, AssignerFunctionLocation.SoftKeyDetail, false, "")));
            strTileSetup.AddChild(strPathLabel);
            idInitialized.AddChild(strTileSetup);

            var strFollowSetup = DisableBookmark("Follow Setup");
            strFollowSetup.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Follow Mode On/Off", "FollowDetail", AssignerRegularity.Toggle, 0, 0, AssignerFunctionLocation.SoftKeyDetail, false, "")));
            idInitialized.AddChild(strFollowSetup);
            var strExtendedScreen = DisableBookmark("External Screen");
            strExtendedScreen.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Overview", "SelectOverview", AssignerRegularity.Unipolar0to1, 0, 0, AssignerFunctionLocation.SoftKeyDetail, false, "")));
            strExtendedScreen.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Automation", "SelectAutomation", AssignerRegularity.Unipolar0to1, 0, 0, AssignerFunctionLocation.SoftKeyDetail, false, "")));
            idInitialized.AddChild(strExtendedScreen);

            // Adds the branch returned by NodeConverterPaneSite.SortContext directly under the
            // root.
            idInitialized.AddChild(NodeConverterPaneSite.SortContext());
            // Surface Lock is a leaf directly under the root rather than inside a named branch.
            idInitialized.AddChild(ChangeDrive());

            var strEffects = DisableBookmark("Effects");
            var strTempoLink = DisableBookmark("Tempo Link");
            // The six Rack entries all call TapTempoFunction.TempoDelay and are told apart only by
            // the number 1 to 6 in the fourth argument.
            strTempoLink.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Rack 1", "TapTempoFunction.TempoDelay", AssignerRegularity.Incremental, 1, 0, AssignerFunctionLocation.SoftKeyDetail, false, "")));
            strTempoLink.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Rack 2", "TapTempoFunction.TempoDelay", AssignerRegularity.Incremental, 2, 0, AssignerFunctionLocation.SoftKeyDetail, false, "")));
            strTempoLink.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Rack 3", "TapTempoFunction.TempoDelay", AssignerRegularity.Incremental, 3, 0, AssignerFunctionLocation.SoftKeyDetail, false, "")));
            strTempoLink.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Rack 4", "TapTempoFunction.TempoDelay", AssignerRegularity.Incremental, 4, 0, AssignerFunctionLocation.SoftKeyDetail, false, "")));
            strTempoLink.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Rack 5", "TapTempoFunction.TempoDelay", AssignerRegularity.Incremental, 5, 0, AssignerFunctionLocation.SoftKeyDetail, false, "")));
            strTempoLink.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Rack 6", "TapTempoFunction.TempoDelay", AssignerRegularity.Incremental, 6, 0, AssignerFunctionLocation.SoftKeyDetail, false, "")));
            strEffects.AddChild(strTempoLink);
            idInitialized.AddChild(strEffects);

            var strAutomation = DisableBookmark("Automation");
            idInitialized.AddChild(strAutomation);
            // Fire Scene becomes the first child of Automation, ahead of Scene Name and Group
            // Mode, and only after GenerateSymbol has run; the same node object is reused by each
            // rebuild until GenerateSymbol replaces it.
            if (addressAvailable != null) strAutomation.AddChild(addressAvailable);

            strAutomation.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Scene Name", "RenameScene", AssignerRegularity.Unipolar0to1, 0, 0, AssignerFunctionLocation.SoftKeyDetail, false, "")));
            strAutomation.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Group Mode", "AutomationGroupMode", AssignerRegularity.Unipolar0to1, 0, 0, AssignerFunctionLocation.SoftKeyDetail, false, "")));

            var strShowfile = DisableBookmark("Showfile");
            idInitialized.AddChild(strShowfile);
            strShowfile.AddChild(SplitControl());
            strShowfile.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Save As", "ShowfileSaveAs", AssignerRegularity.Unipolar0to1, 0, 0, AssignerFunctionLocation.SoftKeyDetail, false, "")));
        }

        private MiscAssignerArgs.SoftKeyFunctionMenuNode ChangeDrive()
        {
            // Builds the leaf from urlList's fields, so changing that descriptor changes what this
            // leaf triggers.
            var strMenu = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Surface Lock", urlList.Name, urlList.Regularity, urlList.Regular, urlList.Index, AssignerFunctionLocation.SoftKeyDetail, false, "");
            return new MiscAssignerArgs.SoftKeyFunctionMenuNode(strMenu);
        }

        private MiscAssignerArgs.SoftKeyFunctionMenuNode SplitControl()
        {
            // Builds the leaf from colorInstance's fields, so changing that descriptor changes
            // what this leaf triggers.
            var strMenu = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Save", colorInstance.Name, colorInstance.Regularity, colorInstance.Regular, colorInstance.Index, AssignerFunctionLocation.SoftKeyDetail, false, "");
            return new MiscAssignerArgs.SoftKeyFunctionMenuNode(strMenu);
        }

        /// <summary>
        /// Rebuilds the Fire Scene branch from the cue list and drops the cached tree, so the next
        /// FunctionSelectBranch read picks up the new scenes. With an empty cue list the loop does
        /// not run, and Automation still gets a Fire Scene node that has no children.
        /// </summary>
        public void GenerateSymbol(CueNavigatorValueEventArgs childHandler)
        {
            // Clearing the cache is what forces RebuildMethod to attach the new addressAvailable;
            // without it, readers would keep the tree holding the old Fire Scene branch.
            idInitialized = null;
            addressAvailable = AssemblyContextPaneSite.DisableBookmark("Fire Scene");
            // Example with 30 cues: intI takes the values 0, 12 and 24, giving three sub-branches.
            // The first is labelled "1-12" and holds cues 1 to 12; the last holds cues 25 to 30.
            for (var intI = 0; intI < childHandler.CueList.Count; intI += reasonPosition)
            {
                var intStep = intI + reasonPosition;
                var intNumber = intI + 1;
                // Clamps the last group to the list length so the inner loop never indexes past
                // the final cue; for 30 cues and intStep 36, intMax is 30.
                var intMax = childHandler.CueList.Count > intStep ? intStep : childHandler.CueList.Count;
                // The label is built from intNumber and intStep, not intMax, so every label spans
                // a full group of twelve.
                var strExpr = intNumber + "-" + intStep;
                var strAddress = AssemblyContextPaneSite.DisableBookmark(strExpr);
                for (var intJ = intNumber; intJ <= intMax; intJ++)
                {
                    // intJ counts from 1 for display ranges, so the list is read at intJ - 1.
                    var currentOrRight = childHandler.CueList[intJ - 1].SceneName;
                    // Each leaf calls FireScene with the zero-based cue index as its number and
                    // carries the scene name both as its label and as the final argument.
                    strAddress.AddChild(new MiscAssignerArgs.SoftKeyFunctionMenuNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem(currentOrRight, "FireScene", AssignerRegularity.Attenuation2or22or182, intJ - 1, 0, AssignerFunctionLocation.SoftKeyDetail, false, currentOrRight)));
                }
                addressAvailable.AddChild(strAddress);
            }
        }
    }
}
