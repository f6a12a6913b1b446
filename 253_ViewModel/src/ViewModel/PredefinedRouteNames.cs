using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;
using SoftKeyFunctionMenuNode = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode;

namespace ViewModel
{
	internal sealed class PredefinedRouteNames
	{
		/// <summary>
		/// Creates the route name controls for the given label path
		/// </summary>
		private static RouteNamesAssignerControlViewModel[]
			CreateControls(string labelPath, int assignerControlSize)
		{
			// Builds 64 controls per group, numbered 1 to 64. The control index starts at 1, not
			// 0. Every control in one group shares the same label path and size.
			return Enumerable.Range(1, 64)
				.Select(i => new RouteNamesAssignerControlViewModel
					{
						ControlName = labelPath,
						ControlRegularity = AssignerRegularity.RouteName,
						ControlRegular = assignerControlSize,
						ControlIndex = i
					}).ToArray();
		}

		/// <summary>
		/// Creates the route name assigner controls
		/// for the inputs and the outputs.
		/// </summary>
		public PredefinedRouteNames(int controlCount)
		{
			// Make two groups of controls
			RouteNamesAssignerControlViewModel[] adcRouteNames = CreateControls("Input Route Names", controlCount);
			// The inputs and the outputs each get their own set of 64 controls. One index can
			// therefore exist once under the input path and once under the output path.
			RouteNamesAssignerControlViewModel[] dacRouteNames = CreateControls("Output Route Names", controlCount);
			// Both groups go into one combined list, and Register walks that list. A control
			// placed only in one of the subgroup lists below would never be registered.
			this.AllRouteNamesAssignerControlViewModels =
				ActivatorLayoutPaneSite.LoadMenuItem<RouteNamesAssignerControlViewModel>(
					new IEnumerable<RouteNamesAssignerControlViewModel>[] { adcRouteNames, dacRouteNames });
			// One enumerator is shared across both calls, so the second call carries on from where
			// the first one stopped. With take counts of 16 and 8, the analog inputs get controls
			// 1 to 16 and the RENSAVIA inputs get 17 to 24. Swapping these two lines swaps those
			// ranges.
			using (var routeNames = adcRouteNames.AsEnumerable().GetEnumerator())
			{
				// The order of these calls sets which indexes each list receives. The 16 analog
				// entries must be taken before the 8 RENSAVIA entries.
				this.AdcRouteNames = PaneTreePaneSite.LoadMenuItem<RouteNamesAssignerControlViewModel>(routeNames, 16);
				this.RensaviaInputRouteNames = PaneTreePaneSite.LoadMenuItem<RouteNamesAssignerControlViewModel>(routeNames, 8);
			}
			// This is a new enumerator over the output group. The outputs start again at control 1
			// and do not continue from the inputs.
			using (var routeNames = dacRouteNames.AsEnumerable().GetEnumerator())
			{
				// The analog outputs get controls 1 to 16 and the RENSAVIA outputs get 17 to 24 of the
				// output group.
				this.DacRouteNames = PaneTreePaneSite.LoadMenuItem<RouteNamesAssignerControlViewModel>(routeNames, 16);
				this.RensaviaOutputRouteNames = PaneTreePaneSite.LoadMenuItem<RouteNamesAssignerControlViewModel>(routeNames, 8);
			}
		}

		/// <summary>
		/// Returns the control list for the analog inputs
		/// </summary>
		public IEnumerable<RouteNamesAssignerControlViewModel>
			AdcRouteNames { get; private set; }

		/// <summary>
		/// Returns the control list for the analog outputs
		/// </summary>
		public IEnumerable<RouteNamesAssignerControlViewModel>
			DacRouteNames { get; private set; }

		/// <summary>
		/// Returns the control list for the RENSAVIA inputs
		/// </summary>
		public IEnumerable<RouteNamesAssignerControlViewModel>
			RensaviaInputRouteNames { get; private set; }

		/// <summary>
		/// Returns the control list for the RENSAVIA outputs
		/// </summary>
		public IEnumerable<RouteNamesAssignerControlViewModel>
			RensaviaOutputRouteNames { get; private set; }

		/// <summary>
		/// Returns the control list for all controls
		/// </summary>
		public IEnumerable<RouteNamesAssignerControlViewModel>
			AllRouteNamesAssignerControlViewModels { get; private set; }

		/// <summary>
		/// Registers the controls with the system
		/// Making them visible to the drivers
		/// </summary>
		public void Register()
		{
			// Registration goes through the combined list, so each control is loaded once through
			// this path.
			foreach (var control in this.AllRouteNamesAssignerControlViewModels)
				control.LoadIt();
		}
	}

	/// <summary>
	/// Holds the shared node factories for soft-key menu trees.
	/// </summary>
	internal abstract class SoftKeyMenuTreeBase
	{
		protected SoftKeyMenuTreeBase()
		{
		}

		/// <summary>
		/// This is a shared, static placeholder node that stands for no function. Every tree that
		/// refers to it sees the same instance.
		/// </summary>
		public static readonly SoftKeyFunctionMenuNode
			None = new SoftKeyFunctionMenuNode(
			new SoftKeyFunctionMenuItem
				(
				keyFunctionName: "None",
				displayNameKey: "No Function",
				controlRegularity: AssignerRegularity.Index,
				controlRegular: 0,
				controlIndex: 0,
				functionLocation: AssignerFunctionLocation.Here
				)
			);

		/// <summary>
		/// Creates a previously configured soft-key menu node
		/// for the soft-key menu. These nodes are not fully
		/// configured because they are selected solely to go deeper
		/// into the menu system. So give them defaults.
		/// </summary>
		public static SoftKeyFunctionMenuNode CreateBranchNode(string pathName)
		{
			// A branch node only leads deeper into the menu. It has an empty display key, Unknown
			// regularity and location, and zeros for the regular and index.
			var menuItem = new SoftKeyFunctionMenuItem(
				keyFunctionName: pathName,
				displayNameKey: "",
				controlRegularity: AssignerRegularity.NotSet,
				controlRegular: 0,
				controlIndex: 0,
				functionLocation: AssignerFunctionLocation.Unknown
				);

			return new SoftKeyFunctionMenuNode(menuItem);
		}
	}

	/// <summary>
	/// Builds the soft-key menu tree lazily, on first access.
	/// </summary>
	internal class SoftKeyMenuTree : SoftKeyMenuTreeBase
	{
		private SoftKeyFunctionMenuNode
			_menuSelect      = null;

		public SoftKeyMenuTree()
		{
		}

		/// <summary>
		/// Returns the root menu node of the menu tree
		/// </summary>
		public SoftKeyFunctionMenuNode
			MenuSelectBranch
			{ get
				{
					// This check is not locked. If two threads read the property for the first
					// time at once, both may build a tree, and each caller can get a different
					// root.
					if (_menuSelect == null)
						// Create the first time
						// We cannot create the tree upfront
						// because soft-keys may not be available yet.
						InitTreeNode();

					// Show the tree
					return _menuSelect;
				}
			}

		/// <summary>
		/// The order of the AddChild calls sets the order of the children under each node. Setup is
		/// added first, so it comes before the root screen pages.
		/// </summary>
		void InitTreeNode()
		{
			// This is only called when MenuSelectBranch is
			// invoked and the _menuSelect pointer is undefined.
			_menuSelect = CreateBranchNode("Menu Select");

			// Setup is a child of Menu Select
			var _setup = CreateBranchNode("Setup");
			// Setup must be attached before its own children are added. The options branch goes in
			// as Setup's first child.
			_menuSelect.AddChild(_setup);

			// Set up is a collection (options)
			var _setupOptions = CreateBranchNode("Options");
			_setup.AddChild(_setupOptions);

			// Each option leaf uses SoftKeyMenu regularity on the keypad, with zeros for the
			// regular and index. The keys are told apart only by their function name and display
			// key.
			_setupOptions.AddChild(
				new SoftKeyFunctionMenuNode(
					new SoftKeyFunctionMenuItem(
						keyFunctionName: "Console",
						displayNameKey: "ScreenPageSetupOptionsItem.Console",
						controlRegularity: AssignerRegularity.SoftKeyMenu,
						controlRegular: 0,
						controlIndex: 0,
						functionLocation: AssignerFunctionLocation.Here
					)
				)
			);
			_setupOptions.AddChild(
				new SoftKeyFunctionMenuNode(
					new SoftKeyFunctionMenuItem(
						keyFunctionName: "System",
						displayNameKey: "ScreenPageSetupOptionsItem.System",
						controlRegularity: AssignerRegularity.SoftKeyMenu,
						controlRegular: 0,
						controlIndex: 0,
						functionLocation: AssignerFunctionLocation.Here
					)
				)
			);
			_setupOptions.AddChild(
				new SoftKeyFunctionMenuNode(
					new SoftKeyFunctionMenuItem(
						keyFunctionName: "Surface",
						displayNameKey:"ScreenPageSetupOptionsItem.Surface",
						controlRegularity: AssignerRegularity.SoftKeyMenu,
						controlRegular: 0,
						controlIndex: 0,
						functionLocation: AssignerFunctionLocation.Here
					)
				)
			);
			_setupOptions.AddChild(
				new SoftKeyFunctionMenuNode(
					new SoftKeyFunctionMenuItem(
						keyFunctionName: "User",
						displayNameKey: "ScreenPageSetupOptionsItem.User",
						controlRegularity: AssignerRegularity.SoftKeyMenu,
						controlRegular: 0,
						controlIndex: 0,
						functionLocation: AssignerFunctionLocation.Here
					)
				)
			);
			_setupOptions.AddChild(
				new SoftKeyFunctionMenuNode(
					new SoftKeyFunctionMenuItem(
						keyFunctionName: "Remote",
						displayNameKey: "ScreenPageSetupOptionsItem.Remote",
						controlRegularity: AssignerRegularity.SoftKeyMenu,
						controlRegular: 0,
						controlIndex: 0,
						functionLocation: AssignerFunctionLocation.Here
					)
				)
			);

			// From here on the leaves go directly under Setup, after the Options branch.
			_setup.AddChild(
				new SoftKeyFunctionMenuNode(
					new SoftKeyFunctionMenuItem(
						keyFunctionName: "Console Configuration",
						displayNameKey: "ScreenPageSetupItem.ConsoleConfiguration",
						controlRegularity: AssignerRegularity.SoftKeyMenu,
						controlRegular: 0,
						controlIndex: 0,
						functionLocation: AssignerFunctionLocation.Here
					)
				)
			);

			_setup.AddChild(
				new SoftKeyFunctionMenuNode(
					new SoftKeyFunctionMenuItem(
						keyFunctionName: "Layer Manager",
						displayNameKey: "ScreenPageSetupItem.LayerManager",
						controlRegularity: AssignerRegularity.SoftKeyMenu,
						controlRegular: 0,
						controlIndex: 0,
						functionLocation: AssignerFunctionLocation.Here
					)
				)
			);

			_setup.AddChild(
				new SoftKeyFunctionMenuNode(
					new SoftKeyFunctionMenuItem(
						keyFunctionName: "I/O",
						displayNameKey: "ScreenPageSetupItem.IO",
						controlRegularity: AssignerRegularity.SoftKeyMenu,
						controlRegular: 0,
						controlIndex: 0,
						functionLocation: AssignerFunctionLocation.Here
					)
				)
			);

			_setup.AddChild(
				new SoftKeyFunctionMenuNode(
					new SoftKeyFunctionMenuItem(
						keyFunctionName: "Fast Route",
						displayNameKey: "ScreenPageSetupItem.FastRoute",
						controlRegularity: AssignerRegularity.SoftKeyMenu,
						controlRegular: 0,
						controlIndex: 0,
						functionLocation: AssignerFunctionLocation.Here
					)
				)
			);

			_setup.AddChild(
				new SoftKeyFunctionMenuNode(
					new SoftKeyFunctionMenuItem(
						keyFunctionName: "Showfiles",
						displayNameKey: "ScreenPageSetupItem.Showfiles",
						controlRegularity: AssignerRegularity.SoftKeyMenu,
						controlRegular: 0,
						controlIndex: 0,
						functionLocation: AssignerFunctionLocation.Here
					)
				)
			);

			_setup.AddChild(
				new SoftKeyFunctionMenuNode(
					new SoftKeyFunctionMenuItem(
						keyFunctionName: "Presets",
						displayNameKey: "ScreenPageSetupItem.Presets",
						controlRegularity: AssignerRegularity.SoftKeyMenu,
						controlRegular: 0,
						controlIndex: 0,
						functionLocation: AssignerFunctionLocation.Here
					)
				)
			);

			// The remaining leaves are root screen pages placed directly under Menu Select.
			_menuSelect.AddChild(
				new SoftKeyFunctionMenuNode(
					new SoftKeyFunctionMenuItem(
						keyFunctionName: "Automation",
						displayNameKey: "ScreenPageRootItem.Automation",
						controlRegularity: AssignerRegularity.SoftKeyMenu,
						controlRegular: 0,
						controlIndex: 0,
						functionLocation: AssignerFunctionLocation.Here
					)
				)
			);

			_menuSelect.AddChild(
				new SoftKeyFunctionMenuNode(
					new SoftKeyFunctionMenuItem(
						keyFunctionName: "Overview",
						displayNameKey: "ScreenPageRootItem.Overview",
						controlRegularity: AssignerRegularity.SoftKeyMenu,
						controlRegular: 0,
						controlIndex: 0,
						functionLocation: AssignerFunctionLocation.Here
					)
				)
			);

			_menuSelect.AddChild(
				new SoftKeyFunctionMenuNode(
					new SoftKeyFunctionMenuItem(
						keyFunctionName: "Effects",
						displayNameKey: "ScreenPageRootItem.Effects",
						controlRegularity: AssignerRegularity.SoftKeyMenu,
						controlRegular: 0,
						controlIndex: 0,
						functionLocation: AssignerFunctionLocation.Here
					)
				)
			);

			_menuSelect.AddChild(
				new SoftKeyFunctionMenuNode(
					new SoftKeyFunctionMenuItem(
						keyFunctionName: "Matrix",
						displayNameKey: "ScreenPageRootItem.Matrix",
						controlRegularity: AssignerRegularity.SoftKeyMenu,
						controlRegular: 0,
						controlIndex: 0,
						functionLocation: AssignerFunctionLocation.Here
					)
				)
			);

			_menuSelect.AddChild(
				new SoftKeyFunctionMenuNode(
					new SoftKeyFunctionMenuItem(
						keyFunctionName: "Channel View",
						displayNameKey: "ScreenPageRootItem.ChannelView",
						controlRegularity: AssignerRegularity.SoftKeyMenu,
						controlRegular: 0,
						controlIndex: 0,
						functionLocation: AssignerFunctionLocation.Here
					)
				)
			);
		} // end init tree
	} // end class SoftKeyMenuTree

} // end namespace
