/*
 * Lazily builds one fixed "Menu Select" tree of screen-page soft-key functions and gives the same
 * instance to every reader of MenuSelectBranch. The getter takes syncRoot, builds the tree on
 * first access and returns the cached node after that. Nothing here resets the field, so each
 * instance builds the tree at most once. Every item uses Destination regularity, value and videoId
 * 0 and the Assignable location, so items differ only in label and function name.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal class ConnectionContextActivityService : DriveActivityService
    {
        /// <summary>
        /// Stays null until MenuSelectBranch is first read. It is only read and written under
        /// syncRoot.
        /// </summary>
        private MenuListNode menuSelectBranch;
        private readonly object syncRoot = new object();
        
        // ------------------------------ Ctor -------------------------------
        
        public ConnectionContextActivityService()
        { }

        // ------------------------------ Properties ------------------------------
        
        public MenuListNode MenuSelectBranch
        {
            get
            {
                // Without the lock, two first reads at the same time could both build a tree, and
                // one reader would end up holding a node that is later overwritten.
                lock (syncRoot)
                {
                    // Initialize the menu tree if necessary
                    if (menuSelectBranch == null)
                    {
                        BuildMenuSelectBranch();
                    }
                    // Always return the pre-made menu tree for this context
                    return menuSelectBranch;
                }
            }
        }

        // Create the menu tree for the default context
        private void BuildMenuSelectBranch()
        {
            // The field is set before the children are added. That is harmless because readers
            // reach it only through the locked getter.
            menuSelectBranch = FormatToolbox("Menu Select");

            // The root gets seven children in this order: Channel View, Setup, Automation,
            // Overview, Effects, Matrix and Screen Query.
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel View",
                "ScreenPageRootItem.ChannelView", AssignerRegularity.Destination, 0,
                0, AssignerFunctionLocation.Assignable, false)));

            // Setup holds the Options sub-branch first, followed by six setup-page items, for
            // seven children in all.
            MenuListNode setupNode = FormatToolbox("Setup");

            menuSelectBranch.AddChild(setupNode);

            // The Options sub-branch holds six items, for the Console, System, Surface, User,
            // Remote and Network option pages.
            MenuListNode optionsNode = FormatToolbox("Options");

            setupNode.AddChild(optionsNode);

            optionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console",
                "ScreenPageSetupOptionsItem.Console", AssignerRegularity.Destination, 0,
                0, AssignerFunctionLocation.Assignable, false)));

            optionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("System",
                "ScreenPageSetupOptionsItem.System", AssignerRegularity.Destination, 0,
                0, AssignerFunctionLocation.Assignable, false)));

            optionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface",
                "ScreenPageSetupOptionsItem.Surface", AssignerRegularity.Destination, 0,
                0, AssignerFunctionLocation.Assignable, false)));

            optionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User",
                "ScreenPageSetupOptionsItem.User", AssignerRegularity.Destination, 0,
                0, AssignerFunctionLocation.Assignable, false)));

            optionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Remote",
                "ScreenPageSetupOptionsItem.Remote", AssignerRegularity.Destination, 0,
                0, AssignerFunctionLocation.Assignable, false)));

            optionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Network",
                "ScreenPageSetupOptionsItem.Network", AssignerRegularity.Destination, 0,
                0, AssignerFunctionLocation.Assignable, false)));

            setupNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console Configuration",
                "ScreenPageSetupItem.ConsoleConfiguration", AssignerRegularity.Destination, 0,
                0, AssignerFunctionLocation.Assignable, false)));

            setupNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Layer Manager",
                "ScreenPageSetupItem.LayerManager", AssignerRegularity.Destination, 0,
                0, AssignerFunctionLocation.Assignable, false)));

            setupNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("I/O",
                "ScreenPageSetupItem.IO", AssignerRegularity.Destination, 0,
                0, AssignerFunctionLocation.Assignable, false)));

            // The display label and the function name are separate strings and need not match. "XY
            // Routing" uses the function "ScreenPageSetupItem.MelleNor".
            setupNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("XY Routing",
                "ScreenPageSetupItem.MelleNor", AssignerRegularity.Destination, 0,
                0, AssignerFunctionLocation.Assignable, false)));

            setupNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Showfiles",
                "ScreenPageSetupItem.Showfiles", AssignerRegularity.Destination, 0,
                0, AssignerFunctionLocation.Assignable, false)));

            setupNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Presets",
                "ScreenPageSetupItem.Presets", AssignerRegularity.Destination, 0,
                0, AssignerFunctionLocation.Assignable, false)));

            // Appended after Setup, so it comes third among the root's children.
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation",
                "ScreenPageRootItem.Automation", AssignerRegularity.Destination,
                0, 0, AssignerFunctionLocation.Assignable, false)));
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview",
                "ScreenPageRootItem.Overview", AssignerRegularity.Destination, 0,
                0, AssignerFunctionLocation.Assignable, false)));

            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Effects",
                "ScreenPageRootItem.Effects", AssignerRegularity.Destination, 0, 0,
                AssignerFunctionLocation.Assignable, false)));
            
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Matrix",
                "ScreenPageRootItem.Matrix", AssignerRegularity.Destination, 0,
                0, AssignerFunctionLocation.Assignable, false)));
            // The label "Screen Query" is bound to the function "ScreenPageRootItem.MixSelect".
            menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Query",
                "ScreenPageRootItem.MixSelect", AssignerRegularity.Destination, 0,
                0, AssignerFunctionLocation.Assignable, false)));
        }
    }
}
