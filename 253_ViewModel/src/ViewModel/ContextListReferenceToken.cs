/*
 * Builds a "Path Functions" menu tree that lists, for each path type and each visible path, the
 * assignable functions that path type supports. The static constructor fixes the list of path
 * types once from option flags. ExitDrive picks a console or live builder and hands it to
 * AddRegularityNodes, which calls BuildRegularityNode for each path type. Each builder works in
 * two modes: with a null parent it only reports whether the path type has any function, and with a
 * real parent it builds the path's node and its function items. ToggleClient passes the same
 * path-type array to the label monitor whose labels name the path nodes.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.Utils.Extensions;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.MenuLists;
using MenuFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

namespace ViewModel
{
	internal sealed class ContextListReferenceToken : ConditionEditorReferenceToken
	{
		/// <summary>
		/// Passed with the visible display numbers to FragmentNodeItems as the last step of
		/// building each path-type node; nothing else here reads it.
		/// </summary>
		public const int cancelDisposed = 12;
		/// <summary>
		/// Computed once in the static constructor from the option flags read at that moment;
		/// ExitDrive and ToggleClient both use this same array.
		/// </summary>
		private static readonly AssignerRegularity[] regularities;
		/// <summary>
		/// Guards menu building; ExitDrive holds it while BuildRegularityNode takes it again on the
		/// same thread, which works because a C# lock is reentrant.
		/// </summary>
		private readonly object syncRoot = new object();

		static ContextListReferenceToken()
		{
			// Each core path type comes first, followed by its dry variant when dry paths exist.
			// Example: with no dry paths and none of the optional flags, the array is InputA,
			// BusTrimA, ControlRoomAux, PatchbayRoute, OutputFader; with every flag set it holds
			// 14 entries.
			var paths = !Options.Options.HasDryPaths
				? new List<AssignerRegularity> { AssignerRegularity.InputA }
				: new List<AssignerRegularity> { AssignerRegularity.InputA, AssignerRegularity.DryInputA };

			var busTrim = !Options.Options.HasDryPaths
				? new List<AssignerRegularity> { AssignerRegularity.BusTrimA }
				: new List<AssignerRegularity> { AssignerRegularity.BusTrimA, AssignerRegularity.DryBusTrimA };

			var controlRoomAux = !Options.Options.HasDryPaths
				? new List<AssignerRegularity> { AssignerRegularity.ControlRoomAux }
				: new List<AssignerRegularity> { AssignerRegularity.ControlRoomAux, AssignerRegularity.DryControlRoomAux };

			var patchbayRoutes = !Options.Options.HasDryPaths
				? new List<AssignerRegularity> { AssignerRegularity.PatchbayRoute }
				: new List<AssignerRegularity> { AssignerRegularity.PatchbayRoute, AssignerRegularity.DryInputPatchbayRoute };

			var all = paths.ToList();
			all.AddRange(busTrim);
			all.AddRange(controlRoomAux);
			all.AddRange(patchbayRoutes);

			// Optional path types are appended in this fixed order, which becomes the order of the
			// menu branches.
			if (Options.Options.HasMatrices)
			{
				all.Add(AssignerRegularity.MatrixOutput);
			}

			if (Options.Options.HasTalkbackPaths)
			{
				all.Add(AssignerRegularity.TalkbackInput);
			}

			if (Options.Options.HasSoloBussesAndChans)
			{
				all.Add(AssignerRegularity.OutputSolo);
			}

			if (Options.Options.HasTrackBusPaths)
			{
				all.Add(AssignerRegularity.TrackBusOutput);
			}

			if (Options.Options.HasMixMinusPaths)
			{
				all.Add(AssignerRegularity.MixMinusOutput);
			}

			// OutputFader is added whatever the options, so it is always the last entry and the
			// last branch whenever its builder reports functions.
			all.Add(AssignerRegularity.OutputFader);
			regularities = all.ToArray();
		}

		public ContextListReferenceToken()
		{
		}

		/// <summary>
		/// Registers the same array that ExitDrive walks, so the monitored path types match the
		/// menu branches; GetPathLabel reads from this monitor.
		/// </summary>
		public void ToggleClient()
		{
			PathLabelsMonitor.MonitorRegularities(regularities);
		}

		/// <summary>
		/// Prefers the monitor's label for the regular path number; when that is null the display
		/// number is used as invariant text, so display number 7 with no label gives "7".
		/// </summary>
		private string GetPathLabel(AssignerRegularity regularity, int regular, int displayNumber)
			=> PathLabelsMonitor.GetPathLabel(regularity, regular) ?? displayNumber.ToString(CultureInfo.InvariantCulture);

		/// <summary>
		/// Uses the live builder for live-family consoles and the console builder otherwise; the
		/// root gets one child per path type whose built node is non-null and has children.
		/// </summary>
		public MenuListNode ExitDrive()
		{
			var root = SaveIcon("Path Functions");
			lock (syncRoot)
			{
				if (Options.Options.IsLiveFamily)
				{
					AddRegularityNodes(root, regularities, new PathFunctionBuilder(AddLiveFunctions));
				}
				else
				{
					AddRegularityNodes(root, regularities, new PathFunctionBuilder(AddConsoleFunctions));
				}

				return root;
			}
		}

		/// <summary>
		/// Keeps the order of regularityList; a null node means the probe found no functions, and a
		/// node with no children is dropped as well.
		/// </summary>
		private void AddRegularityNodes(MenuListNode parentNode, AssignerRegularity[] regularityList,
			PathFunctionBuilder builder)
		{
			foreach (var regularity in regularityList)
			{
				var node = BuildRegularityNode(regularity, builder);
				if (node != null && node.ReadOnlyChildren.Count > 0)
				{
					parentNode.AddChild(node);
				}
			}
		}

		private MenuListNode BuildRegularityNode(AssignerRegularity regularity, PathFunctionBuilder builder)
		{
			lock (syncRoot)
			{
				// Probe call: with a null parent the builders create no nodes and only report
				// whether this path type supports any function, so unsupported types return null
				// before any lookups happen.
				if (!builder(null, regularity, 0, null))
				{
					return null;
				}

				var node = SaveIcon(regularity.LongLabel());
				// Maps display numbers to regular path numbers; the builder receives the regular
				// number, while the label fallback uses the display number.
				var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);

				var visibleNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
				var count = visibleNumbers.Count;
				// Walks display positions 1..count in visible order and maps each display number
				// back to its regular path number; hidden paths get no entry.
				for (var index = 1; index <= count; index++)
				{
					var displayNumber = visibleNumbers[index - 1];
					var regular = displayToRegular[displayNumber];
					var label = GetPathLabel(regularity, regular, displayNumber);
					// The return value is ignored here; because every capability check depends
					// only on the path type, a successful probe means each visible path gets its
					// own node.
					builder(node, regularity, regular, label);
				}

				// The visible display numbers and cancelDisposed go to FragmentNodeItems, whose
				// result is what the caller tests and attaches.
				return node.FragmentNodeItems(visibleNumbers, cancelDisposed);
			}
		}

		/// <summary>
		/// Console builder: each capability check sets the result even in probe mode, while items
		/// are added only when a path node exists. The order is Mute, the talkback group, Input
		/// Tone, inserts, Cue, then a Backfeed Controls subnode.
		/// </summary>
		private bool AddConsoleFunctions(MenuListNode parentNode, AssignerRegularity regularity, int regular,
			string pathLabel)
		{
			var result = false;

			// pathNode stays null in probe mode, which in turn puts AddBackfeedFunctions into
			// probe mode.
			MenuListNode pathNode = null;
			if (parentNode != null)
			{
				pathNode = SaveIcon(pathLabel);
			}

			if (PathRegularityConfig.HasMute(regularity))
			{
				result = true;
				if (pathNode != null)
				{
					var menuItem = new MenuFunctionMenuItem("Mute", "FaderMute", regularity, regular, 0,
						AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					pathNode.AddChild(new FunctionMenuListNode(menuItem));
				}
			}

			// One capability check adds four items: Talkback, Local Talkback, Ident and Tone.
			if (PathRegularityConfig.HasToneIdTbInject(regularity))
			{
				result = true;
				if (pathNode != null)
				{
					var menuItem = new MenuFunctionMenuItem("Talkback", "Momentary.Talkback", regularity, regular, 0,
						AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					pathNode.AddChild(new FunctionMenuListNode(menuItem));

					var menuItem2 = new MenuFunctionMenuItem("Local Talkback", "Momentary.LocalTalkback", regularity,
						regular, 0, AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					pathNode.AddChild(new FunctionMenuListNode(menuItem2));

					var menuItem3 = new MenuFunctionMenuItem("Ident", "Ident", regularity, regular, 0,
						AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					pathNode.AddChild(new FunctionMenuListNode(menuItem3));

					var menuItem4 = new MenuFunctionMenuItem("Tone", "Tone", regularity, regular, 0,
						AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					pathNode.AddChild(new FunctionMenuListNode(menuItem4));
				}
			}

			if (PathRegularityConfig.HasInputTone(regularity))
			{
				result = true;
				if (pathNode != null)
				{
					var menuItem = new MenuFunctionMenuItem("Input Tone", "InputTone", regularity, regular, 0,
						AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					pathNode.AddChild(new FunctionMenuListNode(menuItem));
				}
			}

			if (PathRegularityConfig.HasOneOrMoreInserts(regularity))
			{
				result = true;
				if (pathNode != null)
				{
					var menuItem = new MenuFunctionMenuItem("Insert", "InsertInA", regularity, regular, 0,
						AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					pathNode.AddChild(new FunctionMenuListNode(menuItem));
					// The second insert item is checked only inside the one-or-more branch, so it
					// never appears without the first.
					if (PathRegularityConfig.HasTwoInserts(regularity))
					{
						var menuItem2 = new MenuFunctionMenuItem("InsertB", "InsertInB", regularity, regular, 0,
							AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
						pathNode.AddChild(new FunctionMenuListNode(menuItem2));
					}
				}
			}

			if (PathRegularityConfig.HasCueInput(regularity))
			{
				result = true;
				if (pathNode != null)
				{
					var menuItem = new MenuFunctionMenuItem("Cue", "Cue", regularity, regular, 0,
						AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					pathNode.AddChild(new FunctionMenuListNode(menuItem));
				}
			}

			// A path type whose only feature is backfeed control still counts as supported; its
			// path node then holds just the Backfeed Controls subnode.
			result |= AddBackfeedFunctions(pathNode, regularity, regular, pathLabel);
			// The path node is attached only when some function applied; in probe mode parentNode
			// is null, so nothing is attached.
			if (parentNode != null & result)
			{
				parentNode.AddChild(pathNode);
			}

			return result;
		}

		/// <summary>
		/// Builds a "Backfeed Controls" subnode of seven backfeed items under the given path node;
		/// with a null parent it only reports whether backfeed control exists.
		/// </summary>
		private bool AddBackfeedFunctions(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
		{
			var result = false;

			MenuListNode backfeedNode = null;
			if (parentNode != null)
			{
				backfeedNode = SaveIcon("Backfeed Controls");
			}

			if (PathRegularityConfig.HasBackfeedControl(regularity))
			{
				result = true;
				if (backfeedNode != null)
				{
					var menuItem = new MenuFunctionMenuItem("AutoCue", "AutoCue", regularity, regular, 0,
						AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					backfeedNode.AddChild(new FunctionMenuListNode(menuItem));

					var menuItem2 = new MenuFunctionMenuItem("BF Cue", "Backfeed.Cue", regularity, regular, 0,
						AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					backfeedNode.AddChild(new FunctionMenuListNode(menuItem2));

					var menuItem3 = new MenuFunctionMenuItem("BF Solo", "Backfeed.OutputSolo", regularity, regular, 0,
						AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					backfeedNode.AddChild(new FunctionMenuListNode(menuItem3));

					var menuItem4 = new MenuFunctionMenuItem("BF TB", "Backfeed.Momentary.Talkback", regularity, regular, 0,
						AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					backfeedNode.AddChild(new FunctionMenuListNode(menuItem4));

					var menuItem5 = new MenuFunctionMenuItem("BF Local TB", "Backfeed.Momentary.LocalTalkback", regularity,
						regular, 0, AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					backfeedNode.AddChild(new FunctionMenuListNode(menuItem5));

					var menuItem6 = new MenuFunctionMenuItem("BF Tone", "Backfeed.Tone", regularity, regular, 0,
						AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					backfeedNode.AddChild(new FunctionMenuListNode(menuItem6));

					var menuItem7 = new MenuFunctionMenuItem("BF Ident", "Backfeed.Ident", regularity, regular, 0,
						AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					backfeedNode.AddChild(new FunctionMenuListNode(menuItem7));
				}
			}

			// Without backfeed control, the subnode created above is discarded rather than
			// attached with no children.
			if (parentNode != null & result)
			{
				parentNode.AddChild(backfeedNode);
			}

			return result;
		}

		/// <summary>
		/// Only the live builder calls this; unlike the other helpers, it creates its "Input
		/// Select" subnode inside the capability branch and fills it with Input A, Input B and
		/// Input B Toggle.
		/// </summary>
		private bool AddInputSelectFunctions(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
		{
			var result = false;
			if (PathRegularityConfig.HasIntercancellingABInputs(regularity))
			{
				result = true;
				if (parentNode != null)
				{
					var inputSelectNode = SaveIcon("Input Select");
					var menuItem = new MenuFunctionMenuItem("Input A", "PressHold.SourceAIn", regularity, regular, 0,
						AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					inputSelectNode.AddChild(new FunctionMenuListNode(menuItem));

					var menuItem2 = new MenuFunctionMenuItem("Input B", "PressHold.SourceBIn", regularity, regular, 0,
						AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					inputSelectNode.AddChild(new FunctionMenuListNode(menuItem2));

					var menuItem3 = new MenuFunctionMenuItem("Input B Toggle", "PressHold.SourceBInToggle", regularity,
						regular, 0, AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					inputSelectNode.AddChild(new FunctionMenuListNode(menuItem3));
					parentNode.AddChild(inputSelectNode);
				}
			}

			return result;
		}

		/// <summary>
		/// Live builder with the same two modes as the console builder; items come in the order
		/// Select Path, Input Select subnode, Mute, inserts, TB IN.
		/// </summary>
		private bool AddLiveFunctions(MenuListNode parentNode, AssignerRegularity regularity, int regular,
			string pathLabel)
		{
			MenuListNode pathNode = null;
			if (parentNode != null)
			{
				pathNode = SaveIcon(pathLabel);
			}

			var flag = false;
			if (PathRegularityConfig.IsLayerablePath(regularity))
			{
				flag = true;
				if (pathNode != null)
				{
					// Select Path is the only item here placed at the rec-safe button location and
					// passing the two extra arguments.
					var menuItem = new MenuFunctionMenuItem("Select Path", "Follow.IsMasterSelectedPath", regularity,
						regular, 0, AssignerFunctionLocation.FaderChannelRecSafeButton, true, pathLabel, null, "Select");
					pathNode.AddChild(new FunctionMenuListNode(menuItem));
				}
			}

			flag |= AddInputSelectFunctions(pathNode, regularity, regular, pathLabel);
			if (PathRegularityConfig.HasMute(regularity))
			{
				flag = true;
				if (pathNode != null)
				{
					var menuItem = new MenuFunctionMenuItem("Mute", "FaderMute", regularity, regular, 0,
						AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					pathNode.AddChild(new FunctionMenuListNode(menuItem));
				}
			}

			if (PathRegularityConfig.HasOneOrMoreInserts(regularity))
			{
				flag = true;
				if (pathNode != null)
				{
					// The first insert reads "Insert A" when a second insert exists and "Insert"
					// otherwise, so a two-insert path shows "Insert A" and "Insert B".
					var menuItem = new MenuFunctionMenuItem(PathRegularityConfig.HasTwoInserts(regularity) ? "Insert A" : "Insert",
						"InsertInA", regularity, regular, 0,
						AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					pathNode.AddChild(new FunctionMenuListNode(menuItem));
					if (PathRegularityConfig.HasTwoInserts(regularity))
					{
						var menuItem2 = new MenuFunctionMenuItem("Insert B", "InsertInB", regularity, regular, 0,
							AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
						pathNode.AddChild(new FunctionMenuListNode(menuItem2));
					}
				}
			}

			if (PathRegularityConfig.HasTalkbackInject(regularity))
			{
				flag = true;
				if (pathNode != null)
				{
					var menuItem = new MenuFunctionMenuItem("TB IN", "MomentaryTalkbackSwitch", regularity, regular, 0,
						AssignerFunctionLocation.FaderChannelMuteButton, true, pathLabel);
					pathNode.AddChild(new FunctionMenuListNode(menuItem));
				}
			}

			if (parentNode != null & flag)
			{
				parentNode.AddChild(pathNode);
			}

			return flag;
		}

		/// <summary>
		/// Contract for both builders: a null parentNode means probe only, returning whether the
		/// path type has any function; a non-null parentNode means build the path's node, attach it
		/// when something applied, and return the same flag.
		/// </summary>
		private delegate bool PathFunctionBuilder(MenuListNode parentNode, AssignerRegularity regularity,
			int regular, string pathLabel);
	}
}
