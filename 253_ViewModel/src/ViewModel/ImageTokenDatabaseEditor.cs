using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    /// Builds the screen-page navigation menu offered as soft-key functions; every entry is a
    /// single-instance screen-page item with no monitor or index.
    /// </summary>
    internal class ImageTokenDatabaseEditor : PathSettingsDatabaseEditor
    {
        private MenuListNode menuSelectBranch;
        private readonly object syncRoot = new object();

        public ImageTokenDatabaseEditor()
        {
        }

        /// <summary>
        /// Built on first read and cached; later reads return the same tree, so callers share and
        /// must not rebuild it.
        /// </summary>
        public MenuListNode MenuSelectBranch
        {
            get
            {
                // The lock makes the null check and the build one step, so concurrent first reads
                // cannot build two trees or see a half-filled one.
                lock (syncRoot)
                {
                    if (menuSelectBranch == null)
                    {
                        BuildMenuSelectBranch();
                    }
                    return menuSelectBranch;
                }
            }
        }

        /// <summary>
        /// Child order here is the order the menu shows, so insert new entries where they should
        /// appear rather than at the end.
        /// </summary>
        private void BuildMenuSelectBranch()
        {
            // The root is assigned before children are added; the getter only runs this while
            // holding the lock, so no other reader sees it early.
            menuSelectBranch = IncreaseAssembly("Menu Select");
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel View", "ScreenPageMenuRootItemChannelView", AssignerRegularity.Only_1, 0, 0, AssignerFunctionLocation.ScreenPage, false,
                    null, null, null)));

            var setup = IncreaseAssembly("Setup");
            menuSelectBranch.AddChild(setup);

            // Options is added to Setup before its own children, so Setup lists Options first,
            // ahead of the configuration items added below.
            var options = IncreaseAssembly("Options");
            setup.AddChild(options);
            options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console", "ScreenPageFullSetupOptionsItemConsole", AssignerRegularity.Only_1, 0, 0,
                AssignerFunctionLocation.ScreenPage, false, null, null, null)));
            options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("System", "ScreenPageFullSetupOptionsItemSystem", AssignerRegularity.Only_1, 0, 0,
                AssignerFunctionLocation.ScreenPage, false, null, null, null)));
            options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface", "ScreenPageFullSetupOptionsItemSurface", AssignerRegularity.Only_1, 0, 0,
                AssignerFunctionLocation.ScreenPage, false, null, null, null)));
            options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User", "ScreenPageFullSetupOptionsItemUser", AssignerRegularity.Only_1, 0, 0,
                AssignerFunctionLocation.ScreenPage, false, null, null, null)));
            options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Remote", "ScreenPageFullSetupOptionsItemRemote", AssignerRegularity.Only_1, 0, 0,
                AssignerFunctionLocation.ScreenPage, false, null, null, null)));
            options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Network", "ScreenPageFullSetupOptionsItemNetwork", AssignerRegularity.Only_1, 0, 0,
                AssignerFunctionLocation.ScreenPage, false, null, null, null)));

            setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console Configuration", "ScreenPageFullSetupItemConsoleConfiguration", AssignerRegularity.Only_1, 0,
                0, AssignerFunctionLocation.ScreenPage, false, null, null, null)));
            setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Layer Manager", "ScreenPageFullSetupItemLayerManager", AssignerRegularity.Only_1, 0, 0,
                AssignerFunctionLocation.ScreenPage, false, null, null, null)));
            setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("I/O", "ScreenPageFullSetupItemIO", AssignerRegularity.Only_1, 0, 0,
                AssignerFunctionLocation.ScreenPage, false, null, null, null)));
            setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("XY Routing", "ScreenPageFullSetupItemMelleNor", AssignerRegularity.Only_1, 0, 0,
                AssignerFunctionLocation.ScreenPage, false, null, null, null)));
            setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Talkback Groups", "ScreenPageFullSetupItemTalkbackGroups", AssignerRegularity.Only_1, 0, 0,
                AssignerFunctionLocation.ScreenPage, false, null, null, null)));

            // File Manager is attached as the last child of Setup, after the five direct Setup
            // items.
            var fileManager = IncreaseAssembly("File Manager");
            setup.AddChild(fileManager);
            fileManager.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Showfiles", "ScreenPageFullSetupFileManagerItemShowfiles", AssignerRegularity.Only_1, 0, 0,
                AssignerFunctionLocation.ScreenPage, false, null, null, null)));
            fileManager.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Patch Manager", "ScreenPageFullSetupFileManagerItemPatchManager", AssignerRegularity.Only_1, 0,
                0, AssignerFunctionLocation.ScreenPage, false, null, null, null)));
            fileManager.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Presets", "ScreenPageFullSetupFileManagerItemPresets", AssignerRegularity.Only_1, 0, 0,
                AssignerFunctionLocation.ScreenPage, false, null, null, null)));

            // These root items come after Setup, so the root reads Channel View, Setup, then
            // Automation through Screen Query.
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", "ScreenPageMenuRootItemAutomation", AssignerRegularity.Only_1, 0, 0,
                AssignerFunctionLocation.ScreenPage, false, null, null, null)));
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", "ScreenPageMenuRootItemOverview", AssignerRegularity.Only_1, 0, 0,
                AssignerFunctionLocation.ScreenPage, false, null, null, null)));
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Effects", "ScreenPageMenuRootItemEffects", AssignerRegularity.Only_1, 0, 0,
                AssignerFunctionLocation.ScreenPage, false, null, null, null)));
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Matrix", "ScreenPageMenuRootItemMatrix", AssignerRegularity.Only_1, 0, 0,
                AssignerFunctionLocation.ScreenPage, false, null, null, null)));
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Query", "ScreenPageMenuRootItemScreenQuery", AssignerRegularity.Only_1, 0, 0,
                AssignerFunctionLocation.ScreenPage, false, null, null, null)));
        }
    }
}
