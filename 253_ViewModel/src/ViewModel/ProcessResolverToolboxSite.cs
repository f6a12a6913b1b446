/*
 * Builds soft-key menu trees of per-path functions, with one subtree per path kind from a fixed
 * list chosen from console options when the type loads. OrderDevice must run for an event menu
 * type before AllocateComponent can return any children for it. OrderDevice calls ResolveBookmark
 * for each path kind. That builds one node per visible path, holding its switch functions, routing
 * submenus from ListCommand and any backfeed controls, and caches the result by event type and
 * path kind. AllocateComponent gathers the cached subtrees under a fresh "Path Functions" node in
 * list order, and FindContext registers the same kinds with the label monitor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Cuelist;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
	// ReSharper disable once InconsistentNaming
	internal sealed class ProcessResolverToolboxSite : DeviceTableToolboxSite
	{
		/// <summary>
		/// Second argument to FragmentNodeItems in both ListCommand and ResolveBookmark.
		/// ListCommand has to qualify it with the class name because its own parameter of the same
		/// name hides it.
		/// </summary>
		public const int nodeLength = 12;

		/// <summary>
		/// Path kinds this site handles, in the order their subtrees appear under Path Functions.
		/// The static constructor fills it once, and ResolveBookmark ignores any kind not in it.
		/// </summary>
		private static readonly AssignerRegularity[] generatorToken;

		/// <summary>
		/// Cache of built subtrees, keyed by event menu type and then by path kind, holding the
		/// fragmented node ResolveBookmark produced. It is per instance, and an entry exists only
		/// for kinds whose last build produced items.
		/// </summary>
		private readonly Dictionary<MenuListsManager.EventMenuType, Dictionary<AssignerRegularity, MenuListNode>>
			childKeywords = new Dictionary<MenuListsManager.EventMenuType, Dictionary<AssignerRegularity, MenuListNode>>();

		/// <summary>
		/// Runs once when the type is first used, so the option flags read here are fixed from then
		/// on, and later changes to Options do not alter the list. For example, with no dry paths
		/// and only matrices enabled, the list is NothingAssigner, Stem, Aux, Master, Matrix,
		/// Hybrid: six entries.
		/// </summary>
		static ProcessResolverToolboxSite()
		{
			// With dry paths, a dry kind follows each of stem, aux and master, giving eight base
			// entries instead of four.
			var arrayOrList = !global::Options.Options.HasDryPaths
				? new List<AssignerRegularity>
				{
					AssignerRegularity.RouteInputToNothingAssigner,
					AssignerRegularity.RouteInputToStem,
					AssignerRegularity.RouteInputToAux,
					AssignerRegularity.RouteToMaster
				}
				: new List<AssignerRegularity>
				{
					AssignerRegularity.RouteInputToNothingAssigner,
					AssignerRegularity.RouteInputToDryPath,
					AssignerRegularity.RouteInputToStem,
					AssignerRegularity.RouteFromAssignerToStemDry,
					AssignerRegularity.RouteInputToAux,
					AssignerRegularity.RouteFromAssignerToAuxDry,
					AssignerRegularity.RouteToMaster,
					AssignerRegularity.RouteFromAssignerToMasterDry
				};

			// Optional kinds are appended in this fixed order, each only if its flag is set.
			if (global::Options.Options.HasMatrices) arrayOrList.Add(AssignerRegularity.RouteInputToMatrix);
			if (global::Options.Options.HasTalkbackPaths) arrayOrList.Add(AssignerRegularity.RouteLocalTalkbackToTalkback);
			if (global::Options.Options.HasSoloBussesAndChans) arrayOrList.Add(AssignerRegularity.RouteSolo);

			if (global::Options.Options.HasTrackBusPaths) arrayOrList.Add(AssignerRegularity.RouteInputToTrackBus);

			if (global::Options.Options.HasMixMinusPaths) arrayOrList.Add(AssignerRegularity.RouteInputToMixMinus);

			// The hybrid assigner kind is always present and always last.
			arrayOrList.Add(AssignerRegularity.RouteInputToHybridAssigner);

			generatorToken = arrayOrList.ToArray();
		}

		public ProcessResolverToolboxSite()
		{
		}

		/// <summary>
		/// Registers every path kind in generatorToken with PathLabelsMonitor, the same monitor
		/// TestMemory reads labels from.
		/// </summary>
		public void FindContext()
		{
			PathLabelsMonitor.MonitorRegularities(generatorToken);
		}

		/// <summary>
		/// Returns the monitor's label for the path given by kind and regular number, or the
		/// display number in invariant culture when the monitor returns null. Note the order:
		/// regular number second, display number third. A path with no label shown at display
		/// number 5 yields "5", whatever its regular number.
		/// </summary>
		private static string TestMemory(AssignerRegularity queryHeader, int currentKeywords, int firstUserData)
		{
			return PathLabelsMonitor.GetPathLabel(
				queryHeader,
				currentKeywords) ??
				firstUserData.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Assembles the top menu from the cache only and builds nothing itself. Cached nodes are
		/// taken in generatorToken order and skipped when they have no children, so before
		/// OrderDevice has run for this event type the returned node is empty.
		/// </summary>
		public MenuListNode AllocateComponent(MenuListsManager.EventMenuType queryHeader)
		{
			var controlIndex = ToggleDomain("Path Functions");
			if (childKeywords.TryGetValue(queryHeader, out var currentRoot))
				foreach (var source in generatorToken)
					if (currentRoot.TryGetValue(source, out var currentControl) && currentControl.ReadOnlyChildren.Count > 0)
						controlIndex.AddChild(currentControl);

			return controlIndex;
		}

		/// <summary>
		/// Rebuilds the cache for one event type, one path kind at a time. The loop variable hides
		/// the nodeLength constant only inside this loop.
		/// </summary>
		public void OrderDevice(MenuListsManager.EventMenuType queryHeader)
		{
			foreach (var nodeLength in generatorToken) ResolveBookmark(queryHeader, nodeLength);
		}

		/// <summary>
		/// Builds a route-in submenu with one item per visible path of the target kind queryHeader,
		/// each routing the source path (kind firstUserData, regular number timerMap) to that
		/// target. Here nodeLength is the source path's label used as the items' menu node name,
		/// hiding the class constant.
		/// </summary>
		private MenuListNode ListCommand(AssignerRegularity queryHeader, string currentKeywords,
			AssignerRegularity firstUserData, int timerMap, string nodeLength)
		{
			var controlIndex = ToggleDomain(currentKeywords);

			var displayToRegular =
				PathNumMapViewer.TheViewer.GetDisplayToRegular(queryHeader);

			var getVisibleDisplayNumbers =
				PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(queryHeader);

			foreach (var source in getVisibleDisplayNumbers)
			{
				// Maps the display number to the regular number the item addresses.
				var destination = displayToRegular[source];
				// Skips routing a path to itself, which can happen only when source and target
				// kinds match. For example, a master path's Master Route In list leaves out that
				// master's own entry.
				if (queryHeader == firstUserData && destination == timerMap)
					continue;

				// The function name is built from the enum value's name, such as
				// "RouteToMasterRouteIn" for the master list. The target's regular number is the
				// last positional argument.
				var soundSource = new SoftKeyFunctionMenuItem(
					TestMemory(queryHeader, destination, source),
					$"{queryHeader}RouteIn",
					firstUserData,
					timerMap,
					destination,
					assignerLocation: AssignerFunctionLocation.Menu,
					onProcessButtonUp: true,
					menuNodeName: nodeLength);

				controlIndex.AddChild(new FunctionMenuListNode(soundSource));
			}

			// Only a populated node goes to FragmentNodeItems. An empty one is returned as is, so
			// callers can test HasSubMenu and drop it.
			if (controlIndex.HasSubMenu)
				return controlIndex.FragmentNodeItems(getVisibleDisplayNumbers, ProcessResolverToolboxSite.nodeLength);
			return controlIndex;
		}

		/// <summary>
		/// Builds the menu for one path kind under one event type and stores it in childKeywords.
		/// Each visible path gets a node of switch functions, each gated by PathRegularityConfig,
		/// then a Routing submenu and then optional backfeed controls, in that order.
		/// </summary>
		private void ResolveBookmark(MenuListsManager.EventMenuType queryHeader,
			AssignerRegularity currentKeywords)
		{
			// Kinds outside generatorToken return here and leave the cache untouched.
			if (!generatorToken.Contains(currentKeywords))
				return;

			// Creates the per-event-type dictionary on first use. Later rebuilds replace or remove
			// its entries but never the dictionary.
			if (!childKeywords.TryGetValue(queryHeader, out var currentRoot))
			{
				currentRoot = new Dictionary<AssignerRegularity, MenuListNode>();
				childKeywords[queryHeader] = currentRoot;
			}

			var controlIndex =
				ToggleDomain(currentKeywords.LongLabel());

			// Both this map and the visible list come from the viewer for the same kind, so each
			// visible display number is looked up here.
			var configuredToRegularMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(currentKeywords);

			var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(currentKeywords);

			// displayNumber holds the visible list's count here, not a display number. ordinal runs
			// from 1 to that count and indexes the visible list from 0.
			for (int displayNumber = visibleDisplayNumbers.Count, ordinal = 1; ordinal <= displayNumber;
				++ordinal)
			{
				// Display number at this position. It keys configuredToRegularMap, and both it and
				// the mapped regular number feed the label.
				var currentUserData = visibleDisplayNumbers[ordinal - 1];
				var firstUserData = configuredToRegularMap[currentUserData];
				var getFullText = TestMemory(currentKeywords, firstUserData, currentUserData);

				// Node for this one path, titled by its label. The same label is passed to every
				// item as menuNodeName.
				var timerMap = ToggleDomain(getFullText);

				// Each switch item passes the path kind and regular number with 0 as the last
				// positional argument. The order of these blocks is the order items appear in the
				// path's node.
				if (PathRegularityConfig.HasMute(currentKeywords))
				{
					var soundSource = new SoftKeyFunctionMenuItem(
						"Mute", "FaderMute", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));
				}
				if (PathRegularityConfig.HasSolo(currentKeywords))
				{
					var soundSource = new SoftKeyFunctionMenuItem(
						"Solo", "Solo", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));
				}
				// AFL and PFL are always added together under the one check.
				if (PathRegularityConfig.HasAflPfl(currentKeywords))
				{
					var soundSource = new SoftKeyFunctionMenuItem(
						"AFL", "AFL", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));

					soundSource = new SoftKeyFunctionMenuItem(
						"PFL", "PFL", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));
				}

				if (PathRegularityConfig.HasInputTone(currentKeywords))
				{
					var soundSource = new SoftKeyFunctionMenuItem(
						"Input Tone", "InputTone", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));
				}
				// One check adds four items at once: tone, ident, talkback and local talkback.
				if (PathRegularityConfig.HasToneIdTbInject(currentKeywords))
				{
					var soundSource = new SoftKeyFunctionMenuItem(
						"Tone", "Tone", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));
					soundSource = new SoftKeyFunctionMenuItem(
						"Ident", "Ident", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));
					soundSource = new SoftKeyFunctionMenuItem(
						"Talkback", "Talkback", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));
					soundSource = new SoftKeyFunctionMenuItem(
						"Local Talkback", "LocalTalkback", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));
				}

				if (PathRegularityConfig.HasTalkbackInject(currentKeywords))
				{
					var soundSource = new SoftKeyFunctionMenuItem(
						"TB IN", "TalkbackOnOffSwitch", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));
				}

				if (PathRegularityConfig.HasCueInput(currentKeywords))
				{
					var soundSource = new SoftKeyFunctionMenuItem(
						"Cue", "Cue", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));
				}

				// The A/B items depend on the event menu type. Sources get separate A and B items,
				// and destinations get toggle items. Any other event type gets none.
				if (PathRegularityConfig.HasIntercancellingABInputs(currentKeywords))
					switch (queryHeader)
					{
						case MenuListsManager.EventMenuType.EventSource:
						{
							var soundSource = new SoftKeyFunctionMenuItem(
								"Input A", "SourceAIn", currentKeywords,
								firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
								onProcessButtonUp: true,
								menuNodeName: getFullText);

							timerMap.AddChild(new FunctionMenuListNode(soundSource));
							soundSource = new SoftKeyFunctionMenuItem(
								"Input B", "SourceBIn", currentKeywords,
								firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
								onProcessButtonUp: true,
								menuNodeName: getFullText);

							timerMap.AddChild(new FunctionMenuListNode(soundSource));
							break;
						}
						case MenuListsManager.EventMenuType.EventDestination:
						{
							var soundSource = new SoftKeyFunctionMenuItem(
								"Input A/B", "SourceInToggle", currentKeywords,
								firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
								onProcessButtonUp: true,
								menuNodeName: getFullText);

							timerMap.AddChild(new FunctionMenuListNode(soundSource));
							soundSource = new SoftKeyFunctionMenuItem(
								"Input B", "SourceBInToggle", currentKeywords,
								firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
								onProcessButtonUp: true,
								menuNodeName: getFullText);

							timerMap.AddChild(new FunctionMenuListNode(soundSource));
							break;
						}
					}

				if (PathRegularityConfig.HasOneOrMoreInserts(currentKeywords))
				{
					var soundSource = new SoftKeyFunctionMenuItem(
						"Insert A", "InsertInA", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));
					// Insert B is checked only inside the insert block, so a kind that reports two
					// inserts but not one or more gets neither.
					if (PathRegularityConfig.HasTwoInserts(currentKeywords))
					{
						soundSource = new SoftKeyFunctionMenuItem(
							"Insert B", "InsertInB", currentKeywords,
							firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
							onProcessButtonUp: true,
							menuNodeName: getFullText);

						timerMap.AddChild(new FunctionMenuListNode(soundSource));
					}
				}

				if (PathRegularityConfig.HasDirectOutMute(currentKeywords))
				{
					var soundSource = new SoftKeyFunctionMenuItem(
						"Output Mute", "OutputMute", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));
				}

				if (PathRegularityConfig.HasDynamics(currentKeywords))
				{
					var soundSource = new SoftKeyFunctionMenuItem(
						"Comp IN", "CompIn", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));
					soundSource = new SoftKeyFunctionMenuItem(
						"Gate IN", "GateIn", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));
				}

				if (PathRegularityConfig.HasEQ(currentKeywords))
				{
					var soundSource = new SoftKeyFunctionMenuItem(
						"EQ IN", "EQIn", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));
					soundSource = new SoftKeyFunctionMenuItem(
						"Filter IN", "FilterIn", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));
				}

				if (PathRegularityConfig.HasDelay(currentKeywords))
				{
					var soundSource = new SoftKeyFunctionMenuItem(
						"Delay IN", "DelayIn", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));
				}

				if (PathRegularityConfig.HasAllPass(currentKeywords))
				{
					var soundSource = new SoftKeyFunctionMenuItem(
						"All Pass IN", "AllPassIn", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					timerMap.AddChild(new FunctionMenuListNode(soundSource));
				}

				// Routing collects route-in submenus from ListCommand, each kept only when it has
				// children. Every RoutesTo check here passes false as its second argument.
				var soundSource3 = ToggleDomain("Routing");

				if (PathRegularityConfig.RoutesToMasters(currentKeywords, false))
				{
					// The current path is the source of these routes, and its label names the
					// items' menu node.
					var current = ListCommand(AssignerRegularity.RouteToMaster, "Master Route In",
						currentKeywords, firstUserData, getFullText);

					if (current.HasSubMenu) soundSource3.AddChild(current);

					// A dry list is added after its wet list only when dry paths exist, matching
					// the layout of generatorToken.
					if (global::Options.Options.HasDryPaths)
					{
						var after = ListCommand(AssignerRegularity.RouteFromAssignerToMasterDry,
							"Dry Master Route In", currentKeywords, firstUserData, getFullText);

						if (after.HasSubMenu)
							soundSource3.AddChild(after);
					}
				}

				if (PathRegularityConfig.RoutesToStems(currentKeywords, false))
				{
					var current = ListCommand(AssignerRegularity.RouteInputToStem, "Stem Route In",
						currentKeywords, firstUserData, getFullText);

					if (current.HasSubMenu) soundSource3.AddChild(current);

					if (global::Options.Options.HasDryPaths)
					{
						var after = ListCommand(AssignerRegularity.RouteFromAssignerToStemDry,
							"Dry Stem Route In", currentKeywords, firstUserData, getFullText);

						if (after.HasSubMenu)
							soundSource3.AddChild(after);
					}
				}

				if (PathRegularityConfig.RoutesToAuxes(currentKeywords, false))
				{
					var current = ListCommand(AssignerRegularity.RouteInputToAux, "Aux Route In",
						currentKeywords, firstUserData, getFullText);

					if (current.HasSubMenu) soundSource3.AddChild(current);

					if (global::Options.Options.HasDryPaths)
					{
						var after = ListCommand(AssignerRegularity.RouteFromAssignerToAuxDry, "Dry Aux Route In",
							currentKeywords, firstUserData, getFullText);

						if (after.HasSubMenu)
							soundSource3.AddChild(after);
					}
				}

				// Mix minus and track bus lists have no dry variant.
				if (PathRegularityConfig.RoutesToMixMinuses(currentKeywords, false))
				{
					var current = ListCommand(AssignerRegularity.RouteInputToMixMinus,
						"Mix Minus Route In", currentKeywords, firstUserData, getFullText);

					if (current.HasSubMenu) soundSource3.AddChild(current);
				}

				if (PathRegularityConfig.RoutesToTrackBusses(currentKeywords, false))
				{
					var current = ListCommand(AssignerRegularity.RouteInputToTrackBus, "Track Route In",
						currentKeywords, firstUserData, getFullText);

					if (current.HasSubMenu) soundSource3.AddChild(current);
				}

				// An empty Routing node is dropped rather than shown.
				if (soundSource3.HasSubMenu) timerMap.AddChild(soundSource3);
				// Backfeed controls get their own submenu of seven fixed items, added whenever the
				// kind supports backfeed, so that submenu is never empty.
				if (PathRegularityConfig.HasBackfeedControl(currentKeywords))
				{
					var current = ToggleDomain("Backfeed Controls");
					var soundSource4 = new SoftKeyFunctionMenuItem(
						"AutoCue", "AutoCue", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					current.AddChild(new FunctionMenuListNode(soundSource4));
					soundSource4 = new SoftKeyFunctionMenuItem(
						"BF Cue", "Backfeed.Cue", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					current.AddChild(new FunctionMenuListNode(soundSource4));
					soundSource4 = new SoftKeyFunctionMenuItem(
						"BF Solo", "Backfeed.OutputSolo", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					current.AddChild(new FunctionMenuListNode(soundSource4));
					soundSource4 = new SoftKeyFunctionMenuItem(
						"BF TB", "Backfeed.Momentary.Talkback", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					current.AddChild(new FunctionMenuListNode(soundSource4));
					soundSource4 = new SoftKeyFunctionMenuItem(
						"BF Local TB", "Backfeed.Momentary.LocalTalkback", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					current.AddChild(new FunctionMenuListNode(soundSource4));
					soundSource4 = new SoftKeyFunctionMenuItem(
						"BF Tone", "Backfeed.Tone", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					current.AddChild(new FunctionMenuListNode(soundSource4));
					soundSource4 = new SoftKeyFunctionMenuItem(
						"BF Ident", "Backfeed.Ident", currentKeywords,
						firstUserData, 0, assignerLocation: AssignerFunctionLocation.Menu,
						onProcessButtonUp: true,
						menuNodeName: getFullText);

					current.AddChild(new FunctionMenuListNode(soundSource4));
					timerMap.AddChild(current);
				}

				// A path with no applicable functions adds no node, so the kind's menu lists only
				// paths that have something to press.
				if (timerMap.HasSubMenu) controlIndex.AddChild(timerMap);
			}

			// The cache entry is only written when at least one path produced items. A rebuild
			// that produces nothing removes whatever was stored before.
			if (controlIndex.HasSubMenu)
				currentRoot[currentKeywords] =
					controlIndex.FragmentNodeItems(visibleDisplayNumbers, nodeLength);
			else
				currentRoot.Remove(currentKeywords);
		}
	}
}
