/*
 * Builds, on first request, a fixed menu tree for screen page selection and then hands out that
 * same tree on every later request. The MenuSelectBranch getter takes a private lock. While the
 * cached root is null it calls RegisterConfig, and it returns the cached root. RegisterConfig gets
 * branch nodes from UnregisterRegistry and adds leaves as FunctionMenuListNode objects wrapping a
 * SoftKeyFunctionMenuItem, each with a label and a dotted key. The order of the AddChild calls is
 * the order in which children appear.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.AssignerDestinations;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.Utils;
using PRIRORA.UIFramework;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.NetworkDatabase;

namespace ViewModel
{
    /// <summary>
    /// Contains menu structure data definitions for the screen page selection menu.
    /// </summary>
    internal class AssistantLayoutConditionInfo : SelectionEventArgsConditionInfo
    {
        /// <summary>
        /// Cached root of the tree; it stays null until the first read of MenuSelectBranch and is
        /// then kept for the life of the instance.
        /// </summary>
        private MenuListNode menuBranchRoot;
        /// <summary>
        /// Serves as the lock for the null check and the build, so two threads reading
        /// MenuSelectBranch together cannot both run RegisterConfig. Because it is readonly, every
        /// caller locks the same object.
        /// </summary>
        private readonly Object _syncLockRegisterConfig = new Object();

        #region Constructors

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public AssistantLayoutConditionInfo()
            : base()
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the Root Node of a Specific Units Default Branch.
        /// </summary>
        public MenuListNode MenuSelectBranch
        {
            // Builds the tree on the first read only, and every read returns the same object.
            get
            {
                // The lock spans the check, the build and the return, so a second caller waits and
                // then sees the finished root instead of building another tree.
                lock (_syncLockRegisterConfig)
                {
                    // Only the first read runs RegisterConfig, and once the root is set the build
                    // never runs again for this instance.
                    if (menuBranchRoot == null)
                        RegisterConfig();
                    // Callers receive the shared cached tree rather than a copy, so any AddChild
                    // on the returned node changes what every later reader sees.
                    return menuBranchRoot;
                }
            }
        }

        #endregion Properties

        #region Operations

        /// <summary>
        /// Registers a Specific Units Default Branch.
        /// </summary>
		private void RegisterConfig()
		{
			// Menu Select
			menuBranchRoot = UnregisterRegistry("Menu Select");	// Branch Root
			{
				// Setup
				MenuListNode setupBranch = UnregisterRegistry("Setup");
				// Setup is attached to the root before its own children are added. Children added
				// afterwards still appear under the root because it is the same node. The root
				// ends with six children: Setup, Automation, Overview, Effects, Matrix and Channel
				// View.
				menuBranchRoot.AddChild(setupBranch);
				{
					// Options
					MenuListNode optionsBranch = UnregisterRegistry("Options");
					// Options is Setup's first child and holds five leaves, from Console to
					// Remote. Setup then gets six leaves, from Console Configuration to Presets.
					// Key prefixes mark the level: ScreenPageSetupOptionsItem, ScreenPageSetupItem
					// and ScreenPageRootItem. The XY Routing key does not follow its label, so
					// keys cannot be derived from labels.
					setupBranch.AddChild(optionsBranch);
					{
						// Console
						optionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console", "ScreenPageSetupOptionsItem.Console", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
						// System
						optionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("System", "ScreenPageSetupOptionsItem.System", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
						// Surface
						optionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface", "ScreenPageSetupOptionsItem.Surface", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
						// User
						optionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User", "ScreenPageSetupOptionsItem.User", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
						// Remote
						optionsBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Remote", "ScreenPageSetupOptionsItem.Remote", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
					}
					// Console Configuration
					setupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console Configuration", "ScreenPageSetupItem.ConsoleConfiguration", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
					// Layer Manager
					setupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Layer Manager", "ScreenPageSetupItem.LayerManager", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
					// I/O
					setupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("I/O", "ScreenPageSetupItem.IO", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
					// XY Routing
					setupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("XY Routing", "ScreenPageSetupItem.MelleNor", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
					// Showfiles
					setupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Showfiles", "ScreenPageSetupItem.Showfiles", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
					// Presets
					setupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Presets", "ScreenPageSetupItem.Presets", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
				}
				// Automation
				menuBranchRoot.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", "ScreenPageRootItem.Automation", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
				// Overview
				menuBranchRoot.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", "ScreenPageRootItem.Overview", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
				// Effects
				menuBranchRoot.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Effects", "ScreenPageRootItem.Effects", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
				// Matrix
				menuBranchRoot.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Matrix", "ScreenPageRootItem.Matrix", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
				// Channel View
				menuBranchRoot.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel View", "ScreenPageRootItem.ChannelView", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.Screen, false, null, null, null)));
			}
		}

		#endregion Operations
	}
}
