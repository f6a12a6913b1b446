/*
 * Builds a fixed "Menu Select" menu tree of soft-key function items the first time it is asked
 * for, then keeps returning that same tree. The MenuSelectBranch getter calls InitializationPass
 * only while the cached root is null. The tree is therefore built once per instance. The root
 * holds a "Setup" branch first, followed by five screen items. Setup in turn holds an "Options"
 * branch of five items and then six setup items. Every leaf wraps a SoftKeyFunctionMenuItem with a
 * display label, a callback name, the MenuSelect category, two zero numeric arguments and the Soft
 * location.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    internal class FileSerializerBuilderType : MenuProviderBuilderType
    {
        /// <summary>
        /// Root of the cached tree; it stays null until the first read of MenuSelectBranch and is
        /// never reset afterwards.
        /// </summary>
        private MenuListNode _containerInstance;

        public FileSerializerBuilderType()
            : base()
        {
        }

        /// <summary>
        /// Builds on first read, so code that never reads this property never allocates the tree.
        /// </summary>
        public MenuListNode MenuSelectBranch
            {
                get
                {
                    if (_containerInstance == null)
                        {
                            InitializationPass();
                        }
                    return _containerInstance;
                }
            }

        /// <summary>
        /// Only the getter calls this, and only while the root is null; a second call would replace
        /// the root with a fresh tree.
        /// </summary>
        private void InitializationPass()
            {
                _containerInstance = SortCondition("Menu Select");
                var setup = SortCondition("Setup");
                // Setup is attached to the root before it has children; later AddChild calls on
                // the same node object still show up under the root.
                _containerInstance.AddChild(setup);
                {
                    var opts = SortCondition("Options");
                    setup.AddChild(opts);
                    opts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console", "ScreenPageSetupOptionsItem.Console", AssignerRegularity.MenuSelect, 0, 0, AssignerFunctionLocation.Soft)));
                    opts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("System", "ScreenPageSetupOptionsItem.System", AssignerRegularity.MenuSelect, 0, 0, AssignerFunctionLocation.Soft)));
                    opts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface", "ScreenPageSetupOptionsItem.Surface", AssignerRegularity.MenuSelect, 0, 0, AssignerFunctionLocation.Soft)));
                    opts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User", "ScreenPageSetupOptionsItem.User", AssignerRegularity.MenuSelect, 0, 0, AssignerFunctionLocation.Soft)));
                    opts.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Remote", "ScreenPageSetupOptionsItem.Remote", AssignerRegularity.MenuSelect, 0, 0, AssignerFunctionLocation.Soft)));
                }
                setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console Configuration", "ScreenPageSetupItem.ConsoleConfiguration", AssignerRegularity.MenuSelect, 0, 0, AssignerFunctionLocation.Soft)));
                setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Layer Manager", "ScreenPageSetupItem.LayerManager", AssignerRegularity.MenuSelect, 0, 0, AssignerFunctionLocation.Soft)));
                setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("I/O", "ScreenPageSetupItem.IO", AssignerRegularity.MenuSelect, 0, 0, AssignerFunctionLocation.Soft)));
                // The label and the callback name differ on this item; each string is passed
                // exactly as written.
                setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("XY Routing", "ScreenPageSetupItem.MelleNor", AssignerRegularity.MenuSelect, 0, 0, AssignerFunctionLocation.Soft)));
                setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Showfiles", "ScreenPageSetupItem.Showfiles", AssignerRegularity.MenuSelect, 0, 0, AssignerFunctionLocation.Soft)));
                setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Presets", "ScreenPageSetupItem.Presets", AssignerRegularity.MenuSelect, 0, 0, AssignerFunctionLocation.Soft)));
                // The root-level screen items come after Setup, so the root ends up with six
                // children: Setup, then these five.
                _containerInstance.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", "ScreenPageRootItem.Automation", AssignerRegularity.MenuSelect, 0, 0, AssignerFunctionLocation.Soft)));
                _containerInstance.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", "ScreenPageRootItem.Overview", AssignerRegularity.MenuSelect, 0, 0, AssignerFunctionLocation.Soft)));
                _containerInstance.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Effects", "ScreenPageRootItem.Effects", AssignerRegularity.MenuSelect, 0, 0, AssignerFunctionLocation.Soft)));
                _containerInstance.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Matrix", "ScreenPageRootItem.Matrix", AssignerRegularity.MenuSelect, 0, 0, AssignerFunctionLocation.Soft)));
                _containerInstance.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel View", "ScreenPageRootItem.ChannelView", AssignerRegularity.MenuSelect, 0, 0, AssignerFunctionLocation.Soft)));
            }
    }
}
