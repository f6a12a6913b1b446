/*
 * Lazily builds a fixed "Menu Select" tree of soft-key items that map to screen page functions. It
 * has top-level page entries plus nested "Setup" and "Tools" submenus, and "Setup" holds its own
 * "Options" and "File Manager" groups. The property builds the tree once under a lock and returns
 * the same instance afterwards. Every item uses the AllRegulars regularity, zero for both numeric
 * arguments, control section 1 and false, so entries differ only by label and function name.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
namespace ViewModel
{
    /// <summary>
    /// Constructs the toolbar data.
    /// </summary>
    internal class PaneScopeToolbarProvider : DomainManagerToolbarProvider
    {
        #region Variables

        /// <summary>
        /// Holds the built menu tree. It stays null until the first read of MenuSelectBranch.
        /// </summary>
        private MenuListNode menuSelectBranch = null;

        /// <summary>
        /// Private lock that keeps the null check and the first build together as one step.
        /// </summary>
        private readonly object syncRoot = new object();

        #endregion Variables

        #region construction methods

        public PaneScopeToolbarProvider()
        {
        } // ctor()

        #endregion construction methods

        #region Attributes

        /// <summary>
        /// Returns the menu tree, building it on first access. The lock stops two concurrent first
        /// readers from each building a tree, and both receive the same node.
        /// </summary>
        public MenuListNode MenuSelectBranch
        {
            get
            {
                lock (this.syncRoot)
                {
                    if (menuSelectBranch == null)
                    {
                        this.BuildMenuSelectBranch();
                    }

                    return
                        (this.menuSelectBranch);
                }
            }
        } // MenuSelectBranch()

        #endregion Attributes

        #region Methods

        /// <summary>
        /// Builds the tree top-down. Each submenu node is attached to its parent before its own
        /// children are added, and the nested braces only scope the local names. It has no null
        /// check of its own, so a second call would replace the stored tree. Only the property,
        /// which checks for null inside the lock, calls it.
        /// </summary>
        private void BuildMenuSelectBranch()
        {
            // The root must be assigned first, because every AddChild call below goes through this
            // field.
            this.menuSelectBranch = UpdateVector("Menu Select");

            // The first six children are plain page entries. Their order here is the order in
            // which they are added to the root.
            this.menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel View", "ScreenPageMenuRootItemChannelView", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

            this.menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", "ScreenPageMenuRootItemAutomation", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

            this.menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", "ScreenPageMenuRootItemOverview", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

            this.menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Effects", "ScreenPageMenuRootItemEffects", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

            this.menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Matrix", "ScreenPageMenuRootItemMatrix", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

            this.menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Query", "ScreenPageMenuRootItemScreenQuery", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

            {
                // "Setup" comes after the six page entries and holds "Options" first, then four
                // direct items, then "File Manager".
                MenuListNode setup = UpdateVector("Setup");
                this.menuSelectBranch.AddChild(setup);

                {
                    // "Options" groups nine setup option pages, added in the order listed below.
                    MenuListNode options = UpdateVector("Options");
                    setup.AddChild(options);

                    options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console", "ScreenPageFullSetupOptionsItemConsole", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

                    options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("System", "ScreenPageFullSetupOptionsItemSystem", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

                    options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface", "ScreenPageFullSetupOptionsItemSurface", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

                    options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User", "ScreenPageFullSetupOptionsItemUser", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

                    options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User Keys", "ScreenPageFullSetupOptionsItemUserKeys", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

                    options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Remote", "ScreenPageFullSetupOptionsItemRemote", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

                    options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Network", "ScreenPageFullSetupOptionsItemNetwork", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

                    options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("DAW", "ScreenPageFullSetupOptionsItemDaw", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

                    options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("External Control", "ScreenPageFullSetupOptionsItemExternalControl", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));
                }

                // These four items sit directly under "Setup", between the "Options" and "File
                // Manager" submenus.
                setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console Configuration", "ScreenPageFullSetupItemConsoleConfiguration", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

                setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Layer Manager", "ScreenPageFullSetupItemLayerManager", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

                setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("I/O", "ScreenPageFullSetupItemIO", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

                setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("XY Routing", "ScreenPageFullSetupItemMelleNor", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

                {
                    // "File Manager" is the last child of "Setup" and holds three file-related
                    // page items.
                    MenuListNode fileManger = UpdateVector("File Manager");
                    setup.AddChild(fileManger);

                    fileManger.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Showfiles", "ScreenPageFullSetupFileManagerItemShowfiles", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

                    fileManger.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Patch Manager", "ScreenPageFullSetupFileManagerItemPatchManager", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

                    fileManger.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Presets", "ScreenPageFullSetupFileManagerItemPresets", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));
                }
            }
            {
                // "Tools" is the last child of the root and holds three tool page items.
                MenuListNode tools = UpdateVector("Tools");
                this.menuSelectBranch.AddChild(tools);

                tools.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Talkback Groups", "ScreenPageFullToolsItemTalkbackGroups", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

                tools.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Signal Switcher", "ScreenPageFullToolsItemSignalSwitcher", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));

                tools.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Event Manager", "ScreenPageFullToolsItemEventManager", AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.NormalMenuControlSection1, false)));
            }
        } // BuildMenuSelectBranch()

        #endregion Methods

    } // class PaneScopeToolbarProvider
} // namespace ViewModel
