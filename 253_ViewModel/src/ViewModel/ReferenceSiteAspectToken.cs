/*
 * Builds a tree of soft-key function menu nodes under a "Function Select" root and caches it in
 * currentCaption. The FunctionSelectBranch getter builds the tree on first access and returns the
 * cached root after that. ResolveServer turns a received cue list into a "Fire Scene" node grouped
 * in blocks of twelve, stores it in categoryLength and clears the cache. The next getter call then
 * rebuilds the whole tree with that node under "Automation". Until ResolveServer has run, the tree
 * has no "Fire Scene" entry.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using SoftKeyFunctionMenuNode = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

namespace ViewModel
{
    class ReferenceSiteAspectToken : VectorTokenAspectToken
    {
        /// <summary>
        /// Number of cues per "Fire Scene" submenu block; ResolveServer uses it both as the loop
        /// step and as the block's upper bound.
        /// </summary>
        public const int firstHandler = 12;
        /// <summary>
        /// Cached root of the built tree; null means the next FunctionSelectBranch read must
        /// rebuild it.
        /// </summary>
        SoftKeyFunctionMenuNode currentCaption;
        /// <summary>
        /// "Fire Scene" node from the latest cue list; stays null until ResolveServer runs, and it
        /// outlives rebuilds of the root.
        /// </summary>
        SoftKeyFunctionMenuNode categoryLength;

        /// <summary>
        /// Function data read back by ClearPath, so the surface lock item's name, regularity and
        /// both numeric fields come from here.
        /// </summary>
        readonly FunctionId dataEnabled = new FunctionId("SurfaceLockSwitch", AssignerRegularity.Toggle, 0, 0); //!< Surface lock switch
        /// <summary>
        /// Function data read back by DeployIcon for the Showfile "Save" item.
        /// </summary>
        readonly FunctionId childSession = new FunctionId("ShowfileSaveSwitch", AssignerRegularity.Flick, 0, 0); //!< Show file save parameters

        /// <summary>
        /// Default constructor
        /// </summary>
        public ReferenceSiteAspectToken() { }

        /// <summary>
        /// The caption menu for the Function Select branch menu
        /// </summary>
        public SoftKeyFunctionMenuNode FunctionSelectBranch
        {
            get 
            {
                // A null cache covers both the first read and any read after ResolveServer has
                // cleared it.
                if (currentCaption == null)
                {
                    ViewCondition();
                }
                return currentCaption; 
            }
        }

        /// <summary>
        /// Build the initial Function Select branch
        /// </summary>
        void ViewCondition()
        {
            // The root is assigned first because every submenu below is added to it in order, and
            // that call order sets the order of the root's children.
            currentCaption = CheckForm("Function Select");
            SoftKeyFunctionMenuNode namesThumbnail = CheckForm("Solo Setup");

            // The three Solo Setup items use AssignerFunctionLocation.Display, while the rest of
            // the tree uses Lcd.
            namesThumbnail.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("SIP", "SoloInPlaceEnable", AssignerRegularity.Flick, 0, 0, AssignerFunctionLocation.Display, false, "")));
            // Both Additive Solo items use the same function name, "AdditiveSolo", and differ only
            // in the fourth argument, 1 for A and 2 for B.
            namesThumbnail.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Additive Solo A", "AdditiveSolo", AssignerRegularity.Presence, 1, 0, AssignerFunctionLocation.Display, false, "")));
            namesThumbnail.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Additive Solo B", "AdditiveSolo", AssignerRegularity.Presence, 2, 0, AssignerFunctionLocation.Display, false, "")));
            currentCaption.AddChild(namesThumbnail);

            // Tile Setup is a second-level menu that groups four submenus, each with its own
            // items.
            SoftKeyFunctionMenuNode tileSetup = CheckForm("Tile Setup");

            SoftKeyFunctionMenuNode faderTiles = CheckForm("Fader Tiles");
            faderTiles.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Screen Follow Select", "ScreenFollowSelectMode", AssignerRegularity.Toggle, 0, 0, AssignerFunctionLocation.Lcd, false, "")));
            tileSetup.AddChild(faderTiles);

            SoftKeyFunctionMenuNode focusFaderLock = CheckForm("Focus Fader Lock");
            focusFaderLock.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Link Channel Control Tile", "FocusLockMode", AssignerRegularity.Toggle, 0, 0, AssignerFunctionLocation.Lcd, false, "")));
            tileSetup.AddChild(focusFaderLock);

            SoftKeyFunctionMenuNode keypad = CheckForm("Keypad");
            keypad.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Lock To User Keys", "KeypadLockMode", AssignerRegularity.Toggle, 0, 0, AssignerFunctionLocation.Lcd, false, "")));
            tileSetup.AddChild(keypad);

            SoftKeyFunctionMenuNode lcd = CheckForm("Path Label LCD");
            lcd.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Show Info", "LcdShowTypeInfoSwitch", AssignerRegularity.Toggle, 0, 0, AssignerFunctionLocation.Lcd, false, "")));
            lcd.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Show Solo", "LcdShowTypeSoloSwitch", AssignerRegularity.Toggle, 0, 0, AssignerFunctionLocation.Lcd, false, "")));
            tileSetup.AddChild(lcd);

            currentCaption.AddChild(tileSetup);

            SoftKeyFunctionMenuNode faderSetup = CheckForm("Follow Setup");
            faderSetup.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Follow Mode On/Off", "FollowDetail", AssignerRegularity.Option, 0, 0, AssignerFunctionLocation.Lcd, false, "")));
            currentCaption.AddChild(faderSetup);

            SoftKeyFunctionMenuNode appSnap = CheckForm("External Screen");
            appSnap.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Overview", "SelectOverview", AssignerRegularity.Flick, 0, 0, AssignerFunctionLocation.Lcd, false, "")));
            appSnap.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Automation", "SelectAutomation", AssignerRegularity.Flick, 0, 0, AssignerFunctionLocation.Lcd, false, "")));
            currentCaption.AddChild(appSnap);

            // The node returned by the static CloneMenu call is placed between External Screen and
            // Surface Lock.
            currentCaption.AddChild(AddinTypeAspectToken.CloneMenu());
            currentCaption.AddChild(ClearPath());

            SoftKeyFunctionMenuNode addinVectorize = CheckForm("Effects");
            SoftKeyFunctionMenuNode addinSet = CheckForm("Tempo Link");

            // The six rack items share "TapTempoFunction.TempoDelay" and are told apart only by
            // the fourth argument, 1 to 6.
            addinSet.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Rack 1", "TapTempoFunction.TempoDelay", AssignerRegularity.Latch, 1, 0, AssignerFunctionLocation.Lcd, false, "")));
            addinSet.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Rack 2", "TapTempoFunction.TempoDelay", AssignerRegularity.Latch, 2, 0, AssignerFunctionLocation.Lcd, false, "")));
            addinSet.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Rack 3", "TapTempoFunction.TempoDelay", AssignerRegularity.Latch, 3, 0, AssignerFunctionLocation.Lcd, false, "")));
            addinSet.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Rack 4", "TapTempoFunction.TempoDelay", AssignerRegularity.Latch, 4, 0, AssignerFunctionLocation.Lcd, false, "")));
            addinSet.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Rack 5", "TapTempoFunction.TempoDelay", AssignerRegularity.Latch, 5, 0, AssignerFunctionLocation.Lcd, false, "")));
            addinSet.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Rack 6", "TapTempoFunction.TempoDelay", AssignerRegularity.Latch, 6, 0, AssignerFunctionLocation.Lcd, false, "")));
            addinVectorize.AddChild(addinSet);

            currentCaption.AddChild(addinVectorize);

            SoftKeyFunctionMenuNode automation = CheckForm("Automation");
            // Automation is attached to the root before its children are added, so it keeps its
            // place after Effects whatever it later contains.
            currentCaption.AddChild(automation);
            // The Fire Scene node is added only when ResolveServer has run, and it then comes
            // before Scene Name and Group Mode.
            if (categoryLength != null)
            {
                automation.AddChild(categoryLength);
            }

            automation.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Scene Name", "RenameScene", AssignerRegularity.Flick, 0, 0, AssignerFunctionLocation.Lcd, false, "")));
            automation.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Group Mode",
                "AutomationGroupMode", AssignerRegularity.Flick, 0, 0, AssignerFunctionLocation.Lcd, false, "")));

            SoftKeyFunctionMenuNode disk = CheckForm("Showfile");
            currentCaption.AddChild(disk);
            // The Save item from DeployIcon is added before "Save As", so it is listed first under
            // Showfile.
            disk.AddChild(DeployIcon());
            disk.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Save As", "ShowfileSaveAs", AssignerRegularity.Flick, 0, 0, AssignerFunctionLocation.Lcd, false, "")));
        }

        /// <summary>
        /// Create menu node for the surface lock switch
        /// </summary>
        /// <returns>Surface lock menu node</returns>
        SoftKeyFunctionMenuNode ClearPath()
        {
            // Only the caption and the Lcd location are set here; every other function value comes
            // from the dataEnabled field.
            SoftKeyFunctionMenuItem resetPath = new SoftKeyFunctionMenuItem("Surface Lock", dataEnabled.Name, dataEnabled.Regularity, dataEnabled.Regular, dataEnabled.Index, AssignerFunctionLocation.Lcd, false, "");
            return new SoftKeyFunctionMenuNode(resetPath);
        }

        /// <summary>
        /// Open Show File Save Parameter
        /// </summary>
        /// <returns>Show file save parameters menu node</returns>
        SoftKeyFunctionMenuNode DeployIcon()
        {
            // Same layout as ClearPath, but the function values come from childSession.
            SoftKeyFunctionMenuItem resetPath = new SoftKeyFunctionMenuItem("Save", childSession.Name, childSession.Regularity, childSession.Regular, childSession.Index, AssignerFunctionLocation.Lcd, false, "");
            return new SoftKeyFunctionMenuNode(resetPath);
        }

        /// <summary>
        /// Rebuild the Fire Scene menu from the received cue list
        /// </summary>
        /// <param name="queryID">Cue list event arguments</param>
        public void ResolveServer(CueNavigatorValueEventArgs queryID)
        {
            // Clearing the cache does not change a tree already handed out; the getter builds a
            // new tree with the new Fire Scene node on its next read.
            currentCaption = null; // allow model to update function menu on next require
            // The new Fire Scene node replaces the old one, so only the latest cue list appears.
            // With an empty list the loop below never runs and the Fire Scene node is left with no
            // children.
            categoryLength = CheckForm("Fire Scene");
            // Example with 30 cues: edge takes the values 0, 12 and 24, giving the blocks "1-12",
            // "13-24" and "25-36".
            for (int edge = 0; edge < queryID.CueList.Count; edge += firstHandler)
            {
                int separatorEnd = edge + firstHandler; // 12
                int sealBase = edge + 1; // cue list number base 1
                // Stops the last block at the end of the list. With 30 cues and edge 24 this gives
                // 30, so the "25-36" block holds only cues 25 to 30.
                int minorLoad = queryID.CueList.Count > separatorEnd ? separatorEnd : queryID.CueList.Count;
                // The label always uses the full block bound separatorEnd and not minorLoad, so a
                // short last block is still labelled with a full range of twelve.
                string placeboSize = (sealBase).ToString() + "-" + (separatorEnd).ToString();
                SoftKeyFunctionMenuNode paddingMargin = CheckForm(placeboSize);

                // balance runs over 1-based cue numbers, so the list index and the item's fourth
                // argument are balance - 1. For example, cue 13 reads CueList[12] and gets the
                // value 12.
                for (int balance = sealBase; balance <= minorLoad; balance++)
                {
                    string egg = queryID.CueList[balance - 1].SceneName;
                    // The scene name is used both as the item caption and as the final string
                    // argument. Every item uses the "FireScene" function with Recall regularity.
                    paddingMargin.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(egg, "FireScene", AssignerRegularity.Recall, balance - 1, 0, AssignerFunctionLocation.Lcd, false, egg)));
                }
                categoryLength.AddChild(paddingMargin);
            }
        }
    }
}
