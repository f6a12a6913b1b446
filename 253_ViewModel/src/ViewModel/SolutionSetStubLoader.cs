/*
 * Builds, on first read of MenuSelectBranch, a menu tree of screen-page commands and keeps it in a
 * field for later reads. DetachDrive makes the Menu Select root, whose first child is a Setup
 * branch. Setup holds an Options sub-branch of five items plus six further items, and five more
 * items follow directly under the root. Every leaf is a SoftKeyFunctionMenuItem in a
 * FunctionMenuListNode using ConfigurationOnly, zeros, the ScreenPressCommand location, false and
 * empty strings. Each command name's prefix matches its depth: ScreenPageSetupOptionsItem,
 * ScreenPageSetupItem or ScreenPageRootItem.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    /// <summary>
    /// Creates a MenuListNode filled with commands, each held by a
    /// <see cref="FunctionMenuListNode"/> with a <see cref="SoftKeyFunctionMenuItem"/>
    /// </summary>
    internal class SolutionSetStubLoader : ClientLayoutStubLoader
    {
        /// <summary>
        /// Construct the loader
        /// </summary>
        public SolutionSetStubLoader()
            : base()
        {
        }

        /// <summary>
        /// Cached root; it stays null until the getter first runs DetachDrive, then is reused for
        /// every read.
        /// </summary>
        private MenuListNode userDataCollection;

        /// <summary>
        /// Returns the root node that has the commands
        /// </summary>
        public MenuListNode MenuSelectBranch
        {
            get
            {
                if (userDataCollection == null)
                {
                    DetachDrive();
                }
                return userDataCollection;
            }
        }

        /// <summary>
        /// Has no null check of its own and relies on the getter to call it only while the field is
        /// null; a direct second call would replace the cached tree.
        /// </summary>
        private void DetachDrive()
        {
            userDataCollection = AllocateCommand("Menu Select");

            #region Setup

            MenuListNode setupBranch = AllocateCommand("Setup");
            // The Setup branch is attached to the root before it is filled. Because the same node
            // object is attached, children added afterwards still appear under it, and it stays
            // the root's first child.
            userDataCollection.AddChild(setupBranch);
            {
                // Options
                MenuListNode optionsBranch = AllocateCommand("Options");
                // Options is added first, so it comes before the six Setup items listed after this
                // block; the braces only limit the scope of optionsBranch.
                setupBranch.AddChild(optionsBranch);
                {
                    // Each Options command is ScreenPageSetupOptionsItem followed by a dot and the
                    // page name, e.g. ScreenPageSetupOptionsItem.Remote for the Remote item.
                    optionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console", "ScreenPageSetupOptionsItem.Console", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ScreenPressCommand, false, "", "")));
                    optionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("System", "ScreenPageSetupOptionsItem.System", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ScreenPressCommand, false, "", "")));
                    optionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface", "ScreenPageSetupOptionsItem.Surface", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ScreenPressCommand, false, "", "")));
                    optionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User", "ScreenPageSetupOptionsItem.User", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ScreenPressCommand, false, "", "")));
                    optionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Remote", "ScreenPageSetupOptionsItem.Remote", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ScreenPressCommand, false, "", "")));
                }
                // Direct Setup pages use the ScreenPageSetupItem prefix; the I/O label maps to the
                // command suffix IO.
                setupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console Configuration", "ScreenPageSetupItem.ConsoleConfiguration", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ScreenPressCommand, false, "", "")));
                setupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Layer Manager", "ScreenPageSetupItem.LayerManager", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ScreenPressCommand, false, "", "")));
                setupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("I/O", "ScreenPageSetupItem.IO", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ScreenPressCommand, false, "", "")));
                setupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Fast Route", "ScreenPageSetupItem.FastRoute", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ScreenPressCommand, false, "", "")));
                setupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Showfiles", "ScreenPageSetupItem.Showfiles", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ScreenPressCommand, false, "", "")));
                setupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Presets", "ScreenPageSetupItem.Presets", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ScreenPressCommand, false, "", "")));
            }

            #endregion

            // These five root-level items follow the Setup branch, giving the root six children in
            // total: Setup, then Automation through Channel View.
            userDataCollection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", "ScreenPageRootItem.Automation", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ScreenPressCommand, false, "", "")));
            userDataCollection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", "ScreenPageRootItem.Overview", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ScreenPressCommand, false, "", "")));
            userDataCollection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Effects", "ScreenPageRootItem.Effects", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ScreenPressCommand, false, "", "")));
            userDataCollection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Matrix", "ScreenPageRootItem.Matrix", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ScreenPressCommand, false, "", "")));
            userDataCollection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel View", "ScreenPageRootItem.ChannelView", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ScreenPressCommand, false, "", "")));
        }
    }
}
