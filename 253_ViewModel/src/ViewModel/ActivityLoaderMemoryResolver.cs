/*
 * Builds, on first request, a fixed menu tree rooted at a "Menu Select" node, and returns that
 * same tree on every later read. The MenuSelectBranch getter takes syncLock, calls
 * BuildMenuSelectBranch only while the field is null, and then returns the field. As a result the
 * build runs at most once per instance, and no reader sees a half-filled tree. Every leaf wraps a
 * SoftKeyFunctionMenuItem with Regular3, indices 0 and 0 and the Gui location; only the label and
 * the function name differ from leaf to leaf.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal class ActivityLoaderMemoryResolver : MenuItemAttributeMemoryResolver
    {
        /// <summary>
        /// Root of the built tree. It stays null until the first MenuSelectBranch read, and only
        /// BuildMenuSelectBranch assigns it.
        /// </summary>
        private MenuListNode menuSelectBranch;

        /// <summary>
        /// Guards the null check and the build together, so two threads reading MenuSelectBranch at
        /// the same time cannot both build the tree.
        /// </summary>
        private readonly object syncLock = new object();

        public ActivityLoaderMemoryResolver()
        {
        }

        public MenuListNode MenuSelectBranch
        {
            get
            {
                // The check and the build share one lock. Without it, a second reader could find
                // the field already set while children are still being added.
                lock (syncLock)
                {
                    if (menuSelectBranch == null)
                        BuildMenuSelectBranch();

                    return menuSelectBranch;
                }
            }
        }

        private void BuildMenuSelectBranch()
        {
            // The root is stored in the field before its children are attached. This is safe only
            // because the caller still holds syncLock.
            menuSelectBranch = DisposeBitmap("Menu Select");
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel View", "ScreenPageRootItem.ChannelView", AssignerRegularity.Regular3, 0, 0, AssignerFunctionLocation.Gui)));

            // Setup is attached to the root before it gets children, so it sits second under the
            // root, after Channel View and before Automation.
            MenuListNode setup = DisposeBitmap("Setup");
            menuSelectBranch.AddChild(setup);

            // Options is the first child of Setup and holds six leaves of its own; the six Setup
            // leaves added below follow it.
            MenuListNode options = DisposeBitmap("Options");
            setup.AddChild(options);
            options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console", "ScreenPageSetupOptionsItem.Console", AssignerRegularity.Regular3, 0, 0, AssignerFunctionLocation.Gui)));
            options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("System", "ScreenPageSetupOptionsItem.System", AssignerRegularity.Regular3, 0, 0, AssignerFunctionLocation.Gui)));
            options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface", "ScreenPageSetupOptionsItem.Surface", AssignerRegularity.Regular3, 0, 0, AssignerFunctionLocation.Gui)));
            options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User", "ScreenPageSetupOptionsItem.User", AssignerRegularity.Regular3, 0, 0, AssignerFunctionLocation.Gui)));
            options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Remote", "ScreenPageSetupOptionsItem.Remote", AssignerRegularity.Regular3, 0, 0, AssignerFunctionLocation.Gui)));
            options.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Network", "ScreenPageSetupOptionsItem.Network", AssignerRegularity.Regular3, 0, 0, AssignerFunctionLocation.Gui)));
            setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console Configuration", "ScreenPageSetupItem.ConsoleConfiguration", AssignerRegularity.Regular3, 0, 0, AssignerFunctionLocation.Gui)));
            setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Layer Manager", "ScreenPageSetupItem.LayerManager", AssignerRegularity.Regular3, 0, 0, AssignerFunctionLocation.Gui)));
            setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("I/O", "ScreenPageSetupItem.IO", AssignerRegularity.Regular3, 0, 0, AssignerFunctionLocation.Gui)));
            setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("XY Routing", "ScreenPageSetupItem.MelleNor", AssignerRegularity.Regular3, 0, 0, AssignerFunctionLocation.Gui)));
            setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Showfiles", "ScreenPageSetupItem.Showfiles", AssignerRegularity.Regular3, 0, 0, AssignerFunctionLocation.Gui)));
            setup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Presets", "ScreenPageSetupItem.Presets", AssignerRegularity.Regular3, 0, 0, AssignerFunctionLocation.Gui)));

            // The last five root leaves come after Setup, so the root ends with seven children:
            // Channel View, Setup and these five.
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", "ScreenPageRootItem.Automation", AssignerRegularity.Regular3, 0, 0, AssignerFunctionLocation.Gui)));
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", "ScreenPageRootItem.Overview", AssignerRegularity.Regular3, 0, 0, AssignerFunctionLocation.Gui)));
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Effects", "ScreenPageRootItem.Effects", AssignerRegularity.Regular3, 0, 0, AssignerFunctionLocation.Gui)));
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Matrix", "ScreenPageRootItem.Matrix", AssignerRegularity.Regular3, 0, 0, AssignerFunctionLocation.Gui)));
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Query", "ScreenPageRootItem.MixSelect", AssignerRegularity.Regular3, 0, 0, AssignerFunctionLocation.Gui)));
        }
    }
}
