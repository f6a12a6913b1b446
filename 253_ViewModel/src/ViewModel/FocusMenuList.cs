/*
 * Builds, on first request, a fixed menu tree of screen page functions under a Menu Select root
 * and caches it. The MenuSelectBranch getter locks syncRoot and calls BuildMenuSelectBranch only
 * while the field is null, so every reader gets the same tree. All items share the same arguments
 * apart from their label and function name: PerConsole, indices 0 and 0, FrontPanel, false and
 * three nulls.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal class FocusMenuList : PathSettingsDatabaseEditor
    {
        /// <summary>
        /// Cached tree root, null until the first read of MenuSelectBranch.
        /// </summary>
        private MenuListNode menuSelectBranch;
        /// <summary>
        /// Lock object held across the null check and the build, so concurrent first readers build
        /// the tree only once.
        /// </summary>
        private readonly object syncRoot = new object();

        public FocusMenuList()
        {
        }

        public MenuListNode MenuSelectBranch
        {
            get
            {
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
        /// Has no null guard of its own, so a second call would replace menuSelectBranch with a
        /// fresh tree. It must be reached only through the getter's check. The order of the
        /// AddChild calls sets the order of the root entries: Channel View, Setup, Automation,
        /// Overview, Effects, Matrix, Screen Query.
        /// </summary>
        private void BuildMenuSelectBranch()
        {
            menuSelectBranch = IncreaseAssembly("Menu Select");
            // Unlike the monitor function items, these use FrontPanel as the location and false
            // for the seventh argument.
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel View", "ScreenPageMenuRootItemChannelView", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false,
                    null, null, null)));

            // Setup is attached to the root before it is filled, which places it second, right
            // after Channel View. Children added to it afterwards still land inside it.
            var setup = IncreaseAssembly("Setup");
            menuSelectBranch.AddChild(setup);

            // Options is the first child of Setup and holds six items: Console, System, Surface,
            // User, Remote and Network.
            var options = IncreaseAssembly("Options");
            setup.AddChild(options);
            options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console", "ScreenPageFullSetupOptionsItemConsole", AssignerRegularity.PerConsole, 0, 0,
                AssignerFunctionLocation.FrontPanel, false, null, null, null)));
            options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("System", "ScreenPageFullSetupOptionsItemSystem", AssignerRegularity.PerConsole, 0, 0,
                AssignerFunctionLocation.FrontPanel, false, null, null, null)));
            options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface", "ScreenPageFullSetupOptionsItemSurface", AssignerRegularity.PerConsole, 0, 0,
                AssignerFunctionLocation.FrontPanel, false, null, null, null)));
            options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User", "ScreenPageFullSetupOptionsItemUser", AssignerRegularity.PerConsole, 0, 0,
                AssignerFunctionLocation.FrontPanel, false, null, null, null)));
            options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Remote", "ScreenPageFullSetupOptionsItemRemote", AssignerRegularity.PerConsole, 0, 0,
                AssignerFunctionLocation.FrontPanel, false, null, null, null)));
            options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Network", "ScreenPageFullSetupOptionsItemNetwork", AssignerRegularity.PerConsole, 0, 0,
                AssignerFunctionLocation.FrontPanel, false, null, null, null)));

            // After Options, Setup gets these five direct items in this order, and then the File
            // Manager node last.
            setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console Configuration", "ScreenPageFullSetupItemConsoleConfiguration", AssignerRegularity.PerConsole, 0,
                0, AssignerFunctionLocation.FrontPanel, false, null, null, null)));
            setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Layer Manager", "ScreenPageFullSetupItemLayerManager", AssignerRegularity.PerConsole, 0, 0,
                AssignerFunctionLocation.FrontPanel, false, null, null, null)));
            setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("I/O", "ScreenPageFullSetupItemIO", AssignerRegularity.PerConsole, 0, 0,
                AssignerFunctionLocation.FrontPanel, false, null, null, null)));
            setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("XY Routing", "ScreenPageFullSetupItemMelleNor", AssignerRegularity.PerConsole, 0, 0,
                AssignerFunctionLocation.FrontPanel, false, null, null, null)));
            setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Talkback Groups", "ScreenPageFullSetupItemTalkbackGroups", AssignerRegularity.PerConsole, 0, 0,
                AssignerFunctionLocation.FrontPanel, false, null, null, null)));

            // File Manager sits at the third level, the deepest in the tree, and holds Showfiles,
            // Patch Manager and Presets.
            var fileManager = IncreaseAssembly("File Manager");
            setup.AddChild(fileManager);
            fileManager.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Showfiles", "ScreenPageFullSetupFileManagerItemShowfiles", AssignerRegularity.PerConsole, 0, 0,
                AssignerFunctionLocation.FrontPanel, false, null, null, null)));
            fileManager.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Patch Manager", "ScreenPageFullSetupFileManagerItemPatchManager", AssignerRegularity.PerConsole, 0,
                0, AssignerFunctionLocation.FrontPanel, false, null, null, null)));
            fileManager.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Presets", "ScreenPageFullSetupFileManagerItemPresets", AssignerRegularity.PerConsole, 0, 0,
                AssignerFunctionLocation.FrontPanel, false, null, null, null)));

            // The remaining root items are added after Setup, so Setup stays second among the
            // seven root entries.
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", "ScreenPageMenuRootItemAutomation", AssignerRegularity.PerConsole, 0, 0,
                AssignerFunctionLocation.FrontPanel, false, null, null, null)));
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", "ScreenPageMenuRootItemOverview", AssignerRegularity.PerConsole, 0, 0,
                AssignerFunctionLocation.FrontPanel, false, null, null, null)));
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Effects", "ScreenPageMenuRootItemEffects", AssignerRegularity.PerConsole, 0, 0,
                AssignerFunctionLocation.FrontPanel, false, null, null, null)));
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Matrix", "ScreenPageMenuRootItemMatrix", AssignerRegularity.PerConsole, 0, 0,
                AssignerFunctionLocation.FrontPanel, false, null, null, null)));
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Query", "ScreenPageMenuRootItemScreenQuery", AssignerRegularity.PerConsole, 0, 0,
                AssignerFunctionLocation.FrontPanel, false, null, null, null)));
        }
    }
}
