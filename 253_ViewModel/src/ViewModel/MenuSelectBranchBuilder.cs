/*
 * Builds a soft key menu tree on the first read of MenuSelectBranch and caches it in _rootMenu.
 * The branch nodes "Menu Select", "Setup" and "Options" come from the inherited nodeMap helper,
 * which gives them an empty identifier. Each leaf node wraps an item with a display label, a
 * dotted identifier string, Config regularity, two zero values and the StaticSoftKey location. In
 * the finished tree the root holds Setup and five leaves, Setup holds Options and six leaves, and
 * Options holds five leaves.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    class MenuSelectBranchBuilder : SoftKeyMenuBase
    {
        /// <summary>
        /// Null until MenuSelectBranch is first read. From then on it holds the root of the
        /// finished tree, because constructMenu only runs while it is null.
        /// </summary>
        private SoftKeyFunctionMenuNode _rootMenu;

        public MenuSelectBranchBuilder()
        {
        }

        /// <summary>
        /// Every read after the first returns the same node instance, so any change a caller makes
        /// to the tree is visible to later readers.
        /// </summary>
        public SoftKeyFunctionMenuNode MenuSelectBranch
        {
            get
            {
                // This null check is what limits construction to one run. Without it, every read
                // would rebuild the whole tree and replace the instance.
                if (_rootMenu == null)
                    constructMenu();

                return _rootMenu;
            }
        }

        private void constructMenu()
        {
            // The root is created first so that each later AddChild call has a parent to attach
            // to.
            _rootMenu = nodeMap("Menu Select");

            SoftKeyFunctionMenuNode setup = nodeMap("Setup");
            _rootMenu.AddChild(setup);

            // Options is a branch nested under Setup, which gives three levels: Menu Select, then
            // Setup, then Options.
            SoftKeyFunctionMenuNode options = nodeMap("Options");
            setup.AddChild(options);

            // All five Options leaves follow one pattern: the label, an identifier made of the
            // ScreenPageSetupOptionsItem prefix and the label, Config regularity, two zeros and
            // StaticSoftKey. To add an entry, copy this call and change the label and identifier.
            options.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(
                "Console", "ScreenPageSetupOptionsItem.Console", AssignerRegularity.Config,
                0, 0, AssignerFunctionLocation.StaticSoftKey)));

            options.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(
                "System", "ScreenPageSetupOptionsItem.System", AssignerRegularity.Config,
                0, 0, AssignerFunctionLocation.StaticSoftKey)));

            options.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(
                "Surface", "ScreenPageSetupOptionsItem.Surface", AssignerRegularity.Config,
                0, 0, AssignerFunctionLocation.StaticSoftKey)));

            options.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(
                "User", "ScreenPageSetupOptionsItem.User", AssignerRegularity.Config,
                0, 0, AssignerFunctionLocation.StaticSoftKey)));

            options.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(
                "Remote", "ScreenPageSetupOptionsItem.Remote", AssignerRegularity.Config,
                0, 0, AssignerFunctionLocation.StaticSoftKey)));

            // Setup's own leaves are added after Options, so Options is the first child added to
            // Setup.
            setup.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(
                "Console Configuration", "ScreenPageSetupItem.ConsoleConfiguration", AssignerRegularity.Config,
                0, 0, AssignerFunctionLocation.StaticSoftKey)));

            setup.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(
                "Layer Manager", "ScreenPageSetupItem.LayerManager", AssignerRegularity.Config,
                0, 0, AssignerFunctionLocation.StaticSoftKey)));

            setup.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(
                "I/O", "ScreenPageSetupItem.IO", AssignerRegularity.Config,
                0, 0, AssignerFunctionLocation.StaticSoftKey)));

            setup.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(
                "Fast Route", "ScreenPageSetupItem.FastRoute", AssignerRegularity.Config,
                0, 0, AssignerFunctionLocation.StaticSoftKey)));

            setup.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(
                "Showfiles", "ScreenPageSetupItem.Showfiles", AssignerRegularity.Config,
                0, 0, AssignerFunctionLocation.StaticSoftKey)));

            setup.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(
                "Presets", "ScreenPageSetupItem.Presets", AssignerRegularity.Config,
                0, 0, AssignerFunctionLocation.StaticSoftKey)));

            // These five leaves attach directly to the root after Setup, and they use the
            // ScreenPageRootItem identifier prefix.
            _rootMenu.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(
                "Automation", "ScreenPageRootItem.Automation", AssignerRegularity.Config,
                0, 0, AssignerFunctionLocation.StaticSoftKey)));

            _rootMenu.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(
                "Overview", "ScreenPageRootItem.Overview", AssignerRegularity.Config,
                0, 0, AssignerFunctionLocation.StaticSoftKey)));

            _rootMenu.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(
                "Effects", "ScreenPageRootItem.Effects", AssignerRegularity.Config,
                0, 0, AssignerFunctionLocation.StaticSoftKey)));

            _rootMenu.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(
                "Matrix", "ScreenPageRootItem.Matrix", AssignerRegularity.Config,
                0, 0, AssignerFunctionLocation.StaticSoftKey)));

            _rootMenu.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(
                "Channel View", "ScreenPageRootItem.ChannelView", AssignerRegularity.Config,
                0, 0, AssignerFunctionLocation.StaticSoftKey)));
        }

    }
}
