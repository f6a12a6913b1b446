/*
 * Builds the "Menu Select" tree of page-navigation soft-key items once per instance and hands it
 * out through a locked, lazily filled property. The first read of MenuSelectBranch calls
 * ConstructScanner, which fills the shared root field, and later reads return that same tree. The
 * root holds Channel View, then a Setup branch, then Automation, Overview, Effects, Matrix and
 * Screen Query. Setup holds an Options sub-branch, several direct items and a File Manager
 * sub-branch. Every item uses the PagerMenu regularity, zero for both numeric arguments and the
 * Global location.
 */
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    internal class PageDictionaryConditionSet : FunctionCollectionConditionSet
    {
        /// <summary>
        /// Root of the tree. It stays null until the first read of MenuSelectBranch and is assigned
        /// only inside ConstructScanner.
        /// </summary>
        MenuListNode conditionFulfilled;
        /// <summary>
        /// Private lock target, so outside code cannot take the same lock as the lazy build.
        /// </summary>
        readonly object childWindow = new object();

        public PageDictionaryConditionSet()
        {

        }

        /// <summary>
        /// Every read after the first returns the same node object, so all callers share one tree
        /// and see any change made to it.
        /// </summary>
        public MenuListNode MenuSelectBranch
        {
            get
            {
                // The null check and the build both run under the lock. Two threads reading at
                // once therefore cannot both see null and build two trees, and neither can get a
                // half-filled tree.
                lock (childWindow)
                {
                    if (this.conditionFulfilled == null)
                    {
                        this.ConstructScanner();
                    }
                    return this.conditionFulfilled;
                }
            }
        }

        /// <summary>
        /// Must run with the lock held and only while the field is null. Calling it again would
        /// replace the root, and anyone holding the earlier node would keep that separate object.
        /// </summary>
        void ConstructScanner()
        {
            // The root is stored in the field before it is filled; no reader sees it half-filled
            // only because every reader waits on the lock.
            this.conditionFulfilled = FunctionCollectionConditionSet.AttachStub("Menu Select");

            this.conditionFulfilled.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel View",
                "ScreenPageMenuRootItemChannelView", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));

            // Setup is attached to the root first and filled afterwards. This works because the
            // child added here is the same node object, so later AddChild calls on it appear under
            // the root.
            var _rootEntry = FunctionCollectionConditionSet.AttachStub("Setup");
            this.conditionFulfilled.AddChild(_rootEntry);

            // Options is added under Setup before any of Setup's direct items, so it becomes
            // Setup's first child.
            var _setupOptions = FunctionCollectionConditionSet.AttachStub("Options");
            _rootEntry.AddChild(_setupOptions);

            _setupOptions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console",
                "ScreenPageFullSetupOptionsItemConsole", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));
            _setupOptions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("System",
                "ScreenPageFullSetupOptionsItemSystem", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));
            _setupOptions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface",
                "ScreenPageFullSetupOptionsItemSurface", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));
            _setupOptions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User",
                "ScreenPageFullSetupOptionsItemUser", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));
            _setupOptions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Remote",
                "ScreenPageFullSetupOptionsItemRemote", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));
            _setupOptions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Network",
                "ScreenPageFullSetupOptionsItemNetwork", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));

            // The items from here up to File Manager hang directly on Setup, after the Options
            // branch.
            _rootEntry.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console Configuration",
                "ScreenPageFullSetupItemConsoleConfiguration", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));

            _rootEntry.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Layer Manager",
                "ScreenPageFullSetupItemLayerManager", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));

            _rootEntry.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("I/O",
                "ScreenPageFullSetupItemIO", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));

            _rootEntry.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("XY Routing",
                "ScreenPageFullSetupItemMelleNor", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));

            _rootEntry.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Talkback Groups",
                "ScreenPageFullSetupItemTalkbackGroups", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));

            // File Manager is Setup's last child and, like Setup, is attached before its three
            // items are added.
            var _filemanager = FunctionCollectionConditionSet.AttachStub("File Manager");
            _rootEntry.AddChild(_filemanager);

            _filemanager.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Showfiles",
                "ScreenPageFullSetupFileManagerItemShowfiles", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));

            _filemanager.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Patch Manager",
                "ScreenPageFullSetupFileManagerItemPatchManager", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));

            _filemanager.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Presets",
                "ScreenPageFullSetupFileManagerItemPresets", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));

            // Back at the root: these five items follow Setup, which itself follows Channel View.
            this.conditionFulfilled.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation",
                "ScreenPageMenuRootItemAutomation", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));

            this.conditionFulfilled.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview",
                "ScreenPageMenuRootItemOverview", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));

            this.conditionFulfilled.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Effects",
                "ScreenPageMenuRootItemEffects", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));

            this.conditionFulfilled.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Matrix",
                "ScreenPageMenuRootItemMatrix", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));

            this.conditionFulfilled.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Query",
                "ScreenPageMenuRootItemScreenQuery", AssignerRegularity.PagerMenu, 0, 0, AssignerFunctionLocation.Global,
                false,
                null, null, null)));
        }
    }
}
