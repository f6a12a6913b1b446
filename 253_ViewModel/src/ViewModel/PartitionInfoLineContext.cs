/*
 * Builds, for each event menu type, a "Path Functions" tree of soft-key function items grouped by
 * path regularity and then by visible path, and caches those trees per event type. The static
 * constructor fixes the regularity list once from Options, and that list sets both which
 * regularity menus get built and their order. SplitIcon must run for an event type before
 * AllocateVector can return anything but an empty root. For each visible path, BuildPathMenu adds
 * items for whichever capabilities PathRegularityConfig reports, plus routing submenus from
 * BuildRouteMenu and backfeed controls. Labels come from PathLabelsMonitor, falling back to the
 * display number.
 */
namespace ViewModel
{
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using Options;
	using PRIRORA.DisplayUtils;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.MiscAssignerArgs;
	using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
	using PRIRORA.UIConfig;
	using PRIRORA.UIFramework;
	using PRIRORA.ViewModel.MenuLists;
	using static PRIRORA.ViewModel.MenuLists.MenuListsManager;

	/// <summary>
	/// Holds the built regularity menus between SplitIcon and AllocateVector; menu nodes are
	/// created through the inherited RegisterTextFile.
	/// </summary>
	internal sealed class PartitionInfoLineContext : ConditionServiceLineContext
	{
		/// <summary>
		/// Cache of built menus, keyed by event type and then by regularity; an inner entry exists
		/// only for a regularity whose last build produced content, because empty ones are removed.
		/// </summary>
		private readonly Dictionary<EventMenuType, Dictionary<AssignerRegularity, MenuListNode>> pathMenusByEventType
			= new Dictionary<EventMenuType, Dictionary<AssignerRegularity, MenuListNode>>();
		/// <summary>
		/// Hands the same regularity list used for menu building to the label monitor, so that
		/// GetPathLabel can look up labels for every regularity that appears in the menus.
		/// </summary>
		public void EditSelection()
		{
			PathLabelsMonitor.MonitorRegularities(menuRegularities);
		}

		/// <summary>
		/// Passed as the second argument to FragmentNodeItems, both for each regularity menu and
		/// for each route menu.
		/// </summary>
		public const int lastTimer = 12;

		/// <summary>
		/// Filled once by the static constructor; its order is the order in which AllocateVector
		/// adds regularity menus to the root.
		/// </summary>
		private static readonly AssignerRegularity[] menuRegularities;
		/// <summary>
		/// Runs once per type initialisation, so Options flags are read only at that point and
		/// later changes to them do not alter the list.
		/// </summary>
		static PartitionInfoLineContext()
		{
			// With dry paths, each main regularity is followed by its dry counterpart (for example
			// StemOut then DryStemMasterOut), which keeps the pairs next to each other in the
			// menu.
			var list = !Options.HasDryPaths
							? new List<AssignerRegularity>
							  {
								  AssignerRegularity.SourceIn,
								  AssignerRegularity.StemOut,
								  AssignerRegularity.AuxSend,
								  AssignerRegularity.MasterIn
							  }
							: new List<AssignerRegularity>
							  {
								  AssignerRegularity.SourceIn,
								  AssignerRegularity.DryLineOut,
								  AssignerRegularity.StemOut,
								  AssignerRegularity.DryStemMasterOut,
								  AssignerRegularity.AuxSend,
								  AssignerRegularity.DryAuxMasterOut,
								  AssignerRegularity.MasterIn,
								  AssignerRegularity.DryMasterOut
							  };

			// The optional regularities are appended in a fixed order after the base set. For
			// example, without dry paths and with only HasMatrices set, the list becomes SourceIn,
			// StemOut, AuxSend, MasterIn, MatrixIn, Destination.
			if (Options.HasMatrices)
			{
				list.Add(AssignerRegularity.MatrixIn);
			}

			if (Options.HasTalkbackPaths)
			{
				list.Add(AssignerRegularity.TalkbackSpill);
			}

			if (Options.HasSoloBussesAndChans)
			{
				list.Add(AssignerRegularity.SoloBusSpill);
			}

			if (Options.HasTrackBusPaths)
			{
				list.Add(AssignerRegularity.TrackBusOut);
			}

			if (Options.HasMixMinusPaths)
			{
				list.Add(AssignerRegularity.MixMinusOut);
			}

			// Destination is added whatever the options are and always comes last.
			list.Add(AssignerRegularity.Destination);
			menuRegularities = list.ToArray();
		}

		/// <summary>
		/// Prefers the monitored label for the path and falls back to the display number in
		/// invariant culture only when the monitor returns null; for example, display number 7 with
		/// no label gives "7".
		/// </summary>
		private static string GetPathLabel(
											AssignerRegularity regularity,
											int path,
											int displayNumber)
		{
			return PathLabelsMonitor.GetPathLabel(regularity, path)
				?? displayNumber.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Builds a fresh "Path Functions" root on each call and attaches the cached regularity
		/// menus for the event type in menuRegularities order. Nothing is built here, so SplitIcon
		/// has to have run first.
		/// </summary>
		public MenuListNode AllocateVector(EventMenuType eventType)
		{
			var pathFunctionsMenu = RegisterTextFile("Path Functions");
			// If SplitIcon has not run for this event type, the root is returned with no children.
			if (pathMenusByEventType.TryGetValue(eventType,
											out var regularityMenus))
			{
				foreach (var regularity in menuRegularities)
				{
					// Regularities that were removed from the cache, or whose menu has no
					// children, are skipped, so the root never shows an empty group.
					if (regularityMenus.TryGetValue(regularity,
											out var regularityMenu)
						&& regularityMenu.ReadOnlyChildren.Count > 0)
					{
						pathFunctionsMenu.AddChild(regularityMenu);
					}
				}
			}

			return pathFunctionsMenu;
		}

		/// <summary>
		/// Builds or rebuilds the menus of every listed regularity for one event type; calling it
		/// again replaces each cached entry or removes it.
		/// </summary>
		public void SplitIcon(EventMenuType eventType)
		{
			foreach (var regularity in menuRegularities)
			{
				BuildPathMenu(eventType, regularity);
			}
		}

		/// <summary>
		/// Builds a submenu that offers the source path one item for each visible path of the
		/// target regularity it can be routed into. Callers keep the result only when HasSubMenu is
		/// true.
		/// </summary>
		private MenuListNode BuildRouteMenu(
												AssignerRegularity targetRegularity,
												string title,
												AssignerRegularity sourceRegularity,
												int sourcePath,
												string label)
		{
			var routeMenu = RegisterTextFile(title);

			// Display numbers are the user-facing order; the map turns each visible display number
			// into the internal path index stored in the item.
			var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(targetRegularity);

			var displayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(targetRegularity);
			foreach (var displayNumber in displayNumbers)
			{
				var path = displayToRegular[displayNumber];
				// Leaves out routing a path into itself, which can only happen when source and
				// target are the same regularity.
				if (targetRegularity == sourceRegularity && path == sourcePath)
				{
					continue;
				}

				// The function name is the target enum name plus "RouteIn", so MasterIn gives
				// "MasterInRouteIn". Here the target path goes in the slot where plain function
				// items pass 0.
				var menuItem = new SoftKeyFunctionMenuItem(
														GetPathLabel(targetRegularity, path, displayNumber),
														targetRegularity + "RouteIn",
														sourceRegularity,
														sourcePath,
														path,
														AssignerFunctionLocation.Destination,
														true,
														label);

				routeMenu.AddChild(new FunctionMenuListNode(menuItem));
			}

			// A route menu with no items is returned unfragmented, and the caller then discards it
			// because HasSubMenu is false.
			return routeMenu.HasSubMenu
						? routeMenu.FragmentNodeItems(displayNumbers,
														PartitionInfoLineContext.lastTimer)
						: routeMenu;
		}

		/// <summary>
		/// Builds one regularity's menu for one event type: a submenu for each visible path,
		/// holding that path's function items, its routing and its backfeed controls, then caches
		/// the result or removes the stale entry.
		/// </summary>
		private void BuildPathMenu(
								EventMenuType eventType,
								AssignerRegularity regularity)
		{
			// Returns without creating a cache entry, so AllocateVector will not see this
			// regularity for the event type.
			if (!menuRegularities.Contains(regularity))
			{
				return;
			}

			// The inner dictionary for an event type is created lazily on first build and then
			// reused by later builds.
			if (!pathMenusByEventType.TryGetValue(eventType,
											out var regularityMenus))
			{
				regularityMenus
					= new Dictionary<AssignerRegularity, MenuListNode>();
				pathMenusByEventType[eventType] = regularityMenus;
			}

			// The regularity menu is always created, but it is stored only if at least one path
			// adds content to it.
			var regularityMenu = RegisterTextFile(regularity.LongLabel());

			var displayToRegular
				= PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);

			var displayNumbers
				= PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

			var count = displayNumbers.Count;
			// The loop runs over the visible paths only and indexes the visible display numbers
			// by position; hidden paths get no entry.
			for (var i = 1; i <= count; i++)
			{
				var displayNumber = displayNumbers[i - 1];
				var path = displayToRegular[displayNumber];
				var pathLabel
					= GetPathLabel(regularity, path, displayNumber);

				var pathMenu = RegisterTextFile(
											pathLabel);

				// Every plain function item below follows one pattern: display text, function
				// name, regularity, path, 0, Destination location, true and the path label. Only
				// the text and the function name differ, and each group is gated by one capability
				// check.
				if (PathRegularityConfig.HasMute(regularity))
				{
					var menuItem
						= new SoftKeyFunctionMenuItem(
													"Mute",
													"FaderMute",
													regularity,
													path,
													0,
													AssignerFunctionLocation
														.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(menuItem));
				}

				if (PathRegularityConfig.HasSolo(regularity))
				{
					var menuItem
						= new SoftKeyFunctionMenuItem(
													"Solo",
													"Solo",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(menuItem));
				}

				// AFL and PFL come as a pair under one capability check.
				if (PathRegularityConfig.HasAflPfl(regularity))
				{
					var menuItem
						= new SoftKeyFunctionMenuItem(
													"AFL",
													"AFL",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(menuItem));
					var secondItem
						= new SoftKeyFunctionMenuItem(
													"PFL",
													"PFL",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(secondItem));
				}

				if (PathRegularityConfig.HasInputTone(regularity))
				{
					var menuItem
						= new SoftKeyFunctionMenuItem(
													"Input Tone",
													"InputTone",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(menuItem));
				}

				// The tone/ident/talkback capability adds four items together: Tone, Ident,
				// Talkback and Local Talkback.
				if (PathRegularityConfig.HasToneIdTbInject(regularity))
				{
					var menuItem
						= new SoftKeyFunctionMenuItem(
													"Tone",
													"Tone",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(menuItem));

					var secondItem
						= new SoftKeyFunctionMenuItem(
													"Ident",
													"Ident",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(secondItem));

					var thirdItem
						= new SoftKeyFunctionMenuItem(
													"Talkback",
													"Talkback",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(thirdItem));

					var fourthItem
						= new SoftKeyFunctionMenuItem(
													"Local Talkback",
													"LocalTalkback",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(fourthItem));
				}

				if (PathRegularityConfig.HasTalkbackInject(regularity))
				{
					var menuItem
						= new SoftKeyFunctionMenuItem(
													"TB IN",
													"TalkbackOnOffSwitch",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(menuItem));
				}

				if (PathRegularityConfig.HasCueInput(regularity))
				{
					var menuItem
						= new SoftKeyFunctionMenuItem(
													"Cue",
													"Cue",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(menuItem));
				}

				// The A/B input items depend on the event type: source menus get separate "Input
				// A" and "Input B" items, destination menus get toggle functions, and any other
				// event type gets neither.
				if (PathRegularityConfig.HasIntercancellingABInputs(
					regularity))
				{
					if (eventType == EventMenuType.EventSource)
					{
						var menuItem
							= new SoftKeyFunctionMenuItem(
														"Input A",
														"SourceAIn",
														regularity,
														path,
														0,
														AssignerFunctionLocation
															.Destination,
														true,
														pathLabel);

						pathMenu.AddChild(new FunctionMenuListNode(menuItem));
						var secondItem
							= new SoftKeyFunctionMenuItem(
														"Input B",
														"SourceBIn",
														regularity,
														path,
														0,
														AssignerFunctionLocation
															.Destination,
														true,
														pathLabel);

						pathMenu.AddChild(new FunctionMenuListNode(secondItem));
					}
					else if (eventType == EventMenuType.EventDestination)
					{
						var menuItem
							= new SoftKeyFunctionMenuItem(
														"Input A/B",
														"SourceInToggle",
														regularity,
														path,
														0,
														AssignerFunctionLocation
															.Destination,
														true,
														pathLabel);

						pathMenu.AddChild(new FunctionMenuListNode(menuItem));
						var secondItem
							= new SoftKeyFunctionMenuItem(
														"Input B",
														"SourceBInToggle",
														regularity,
														path,
														0,
														AssignerFunctionLocation
															.Destination,
														true,
														pathLabel);

						pathMenu.AddChild(new FunctionMenuListNode(secondItem));
					}
				}

				// "Insert B" is offered only inside the one-or-more-inserts branch and only when
				// the regularity also has two inserts.
				if (PathRegularityConfig.HasOneOrMoreInserts(regularity))
				{
					var menuItem
						= new SoftKeyFunctionMenuItem(
													"Insert A",
													"InsertInA",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(menuItem));
					if (PathRegularityConfig.HasTwoInserts(regularity))
					{
						var secondItem
							= new SoftKeyFunctionMenuItem(
														"Insert B",
														"InsertInB",
														regularity,
														path,
														0,
														AssignerFunctionLocation
															.Destination,
														true,
														pathLabel);

						pathMenu.AddChild(new FunctionMenuListNode(secondItem));
					}
				}

				if (PathRegularityConfig.HasDirectOutMute(regularity))
				{
					var menuItem
						= new SoftKeyFunctionMenuItem(
													"Output Mute",
													"OutputMute",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(menuItem));
				}

				if (PathRegularityConfig.HasDynamics(regularity))
				{
					var menuItem
						= new SoftKeyFunctionMenuItem(
													"Comp IN",
													"CompIn",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(menuItem));
					var secondItem
						= new SoftKeyFunctionMenuItem(
													"Gate IN",
													"GateIn",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(secondItem));
				}

				if (PathRegularityConfig.HasEQ(regularity))
				{
					var menuItem
						= new SoftKeyFunctionMenuItem(
													"EQ IN",
													"EQIn",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(menuItem));
					var secondItem
						= new SoftKeyFunctionMenuItem(
													"Filter IN",
													"FilterIn",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(secondItem));
				}

				if (PathRegularityConfig.HasDelay(regularity))
				{
					var menuItem
						= new SoftKeyFunctionMenuItem(
													"Delay IN",
													"DelayIn",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(menuItem));
				}

				if (PathRegularityConfig.HasAllPass(regularity))
				{
					var menuItem
						= new SoftKeyFunctionMenuItem(
													"All Pass IN",
													"AllPassIn",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					pathMenu.AddChild(new FunctionMenuListNode(menuItem));
				}

				// Route submenus are collected here and the routing menu is attached only if at
				// least one of them has items.
				var routingMenu
					= RegisterTextFile("Routing");

				// Master, stem and aux routing each add a dry variant when Options.HasDryPaths is
				// set; each of the six is kept only when it has items.
				if (PathRegularityConfig.RoutesToMasters(
															regularity,
															false))
				{
					var routeMenu
						= BuildRouteMenu(
										AssignerRegularity.MasterIn,
										"Master Route In",
										regularity,
										path,
										pathLabel);

					if (routeMenu.HasSubMenu)
					{
						routingMenu.AddChild(routeMenu);
					}

					if (Options.HasDryPaths)
					{
						var dryRouteMenu
							= BuildRouteMenu(
											AssignerRegularity.DryMasterOut,
											"Dry Master Route In",
											regularity,
											path,
											pathLabel);

						if (dryRouteMenu.HasSubMenu)
						{
							routingMenu.AddChild(dryRouteMenu);
						}
					}
				}

				if (PathRegularityConfig.RoutesToStems(
														regularity,
														false))
				{
					var routeMenu
						= BuildRouteMenu(
										AssignerRegularity.StemOut,
										"Stem Route In",
										regularity,
										path,
										pathLabel);

					if (routeMenu.HasSubMenu)
					{
						routingMenu.AddChild(routeMenu);
					}

					if (Options.HasDryPaths)
					{
						var dryRouteMenu
							= BuildRouteMenu(
											AssignerRegularity
												.DryStemMasterOut,
											"Dry Stem Route In",
											regularity,
											path,
											pathLabel);

						if (dryRouteMenu.HasSubMenu)
						{
							routingMenu.AddChild(dryRouteMenu);
						}
					}
				}

				if (PathRegularityConfig.RoutesToAuxes(
														regularity,
														false))
				{
					var routeMenu
						= BuildRouteMenu(
										AssignerRegularity.AuxSend,
										"Aux Route In",
										regularity,
										path,
										pathLabel);

					if (routeMenu.HasSubMenu)
					{
						routingMenu.AddChild(routeMenu);
					}

					if (Options.HasDryPaths)
					{
						var dryRouteMenu
							= BuildRouteMenu(
											AssignerRegularity.DryAuxMasterOut,
											"Dry Aux Route In",
											regularity,
											path,
											pathLabel);

						if (dryRouteMenu.HasSubMenu)
						{
							routingMenu.AddChild(dryRouteMenu);
						}
					}
				}

				// Mix-minus and track-bus routing have no dry variant.
				if (PathRegularityConfig.RoutesToMixMinuses(
															regularity,
															false))
				{
					var routeMenu
						= BuildRouteMenu(
										AssignerRegularity.MixMinusOut,
										"Mix Minus Route In",
										regularity,
										path,
										pathLabel);

					if (routeMenu.HasSubMenu)
					{
						routingMenu.AddChild(routeMenu);
					}
				}

				if (PathRegularityConfig.RoutesToTrackBusses(
															regularity,
															false))
				{
					var routeMenu
						= BuildRouteMenu(
										AssignerRegularity.TrackBusOut,
										"Track Route In",
										regularity,
										path,
										pathLabel);

					if (routeMenu.HasSubMenu)
					{
						routingMenu.AddChild(routeMenu);
					}
				}

				// A path whose targets were all filtered out gets no empty "Routing" entry.
				if (routingMenu.HasSubMenu)
				{
					pathMenu.AddChild(routingMenu);
				}

				// All seven backfeed items are added unconditionally once the capability holds, so
				// this menu is never empty and is attached without a HasSubMenu check.
				if (PathRegularityConfig.HasBackfeedControl(regularity))
				{
					var backFeedControlMenu
						= RegisterTextFile("Backfeed Controls");

					var autocueMenu
						= new SoftKeyFunctionMenuItem(
													"AutoCue",
													"AutoCue",
													regularity,
													path,
													0,
													AssignerFunctionLocation
														.Destination,
													true,
													pathLabel);

					backFeedControlMenu.AddChild(
												new FunctionMenuListNode(
																	autocueMenu));
					var cueItem
						= new SoftKeyFunctionMenuItem(
													"BF Cue",
													"Backfeed.Cue",
													regularity,
													path,
													0,
													AssignerFunctionLocation
														.Destination,
													true,
													pathLabel);

					backFeedControlMenu.AddChild(
												new FunctionMenuListNode(
																	cueItem));
					var soloItem
						= new SoftKeyFunctionMenuItem(
													"BF Solo",
													"Backfeed.OutputSolo",
													regularity,
													path,
													0,
													AssignerFunctionLocation
														.Destination,
													true,
													pathLabel);

					backFeedControlMenu.AddChild(
												new FunctionMenuListNode(
																	soloItem));
					var talkbackItem
						= new SoftKeyFunctionMenuItem(
													"BF TB",
													"Backfeed.Momentary.Talkback",
													regularity,
													path,
													0,
													AssignerFunctionLocation.Destination,
													true,
													pathLabel);

					backFeedControlMenu.AddChild(
												new FunctionMenuListNode(
																	talkbackItem));
					var localTalkbackItem
						= new SoftKeyFunctionMenuItem(
													"BF Local TB",
													"Backfeed.Momentary.LocalTalkback",
													regularity,
													path,
													0,
													AssignerFunctionLocation
														.Destination,
													true,
													pathLabel);

					backFeedControlMenu.AddChild(
												new FunctionMenuListNode(
																	localTalkbackItem));
					var toneItem
						= new SoftKeyFunctionMenuItem(
													"BF Tone",
													"Backfeed.Tone",
													regularity,
													path,
													0,
													AssignerFunctionLocation
														.Destination,
													true,
													pathLabel);

					backFeedControlMenu.AddChild(
												new FunctionMenuListNode(
																	toneItem));
					var identItem
						= new SoftKeyFunctionMenuItem(
													"BF Ident",
													"Backfeed.Ident",
													regularity,
													path,
													0,
													AssignerFunctionLocation
														.Destination,
													true,
													pathLabel);

					backFeedControlMenu.AddChild(
												new FunctionMenuListNode(
																	identItem));

					pathMenu.AddChild(backFeedControlMenu);
				}

				// A path with no applicable functions, routing or backfeed is left out of the
				// regularity menu.
				if (pathMenu.HasSubMenu)
				{
					regularityMenu.AddChild(pathMenu);
				}
			}

			// A non-empty menu is fragmented with the visible display numbers before caching; an
			// empty one clears any entry left by an earlier build, so AllocateVector does not pick
			// up stale content.
			if (regularityMenu.HasSubMenu)
			{
				regularityMenus[regularity]
					= regularityMenu.FragmentNodeItems(displayNumbers,
											lastTimer);
			}
			else
			{
				regularityMenus.Remove(regularity);
			}
		}
	}
}
