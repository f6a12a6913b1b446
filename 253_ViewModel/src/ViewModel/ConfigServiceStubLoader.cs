/*
 * Builds and caches a "Path Functions" menu tree with one submenu per path regularity. Each
 * submenu lists that regularity's visible paths, with their function items and routing submenus.
 * PublishDockingPane builds every menu, and RegisterSymbol gathers the cached non-empty ones under
 * a fresh root. Path number map changes and path label changes arrive through two batchers: map
 * changes rebuild every menu, while label changes only relabel existing nodes in place. Both
 * batched handlers end by raising queryCache, so listeners can fetch the tree again through
 * RegisterSymbol.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;

namespace ViewModel {
	/// <summary>
	/// Handle updates and build a per-regularity menu items.
	/// </summary>
	internal sealed class ConfigServiceStubLoader : ClientLayoutStubLoader {
		/// <summary>
		/// Passed to every FragmentNodeItems call here, both for the route-in submenus and for each
		/// finished regularity menu.
		/// </summary>
		public const int cancelInitialized = 12;
		/// <summary>
		/// Interval argument given to both batchers.
		/// </summary>
		private const int BatchIntervalMilliseconds = 500;
		/// <summary>
		/// Shared by both batchers and both batched handlers; the map-change trace checks the
		/// switch first, so the regularity list is only formatted when it will be written.
		/// </summary>
		private static readonly SeverityTraceSource Tracer
			= new SeverityTraceSource("PathEventDestinationMenuBuilder", true);

		/// <summary>
		/// Supplies path labels while menus are built and raises PathLabelChanged when they change.
		/// </summary>
		private readonly PathLabelsMonitor pathLabels;
		/// <summary>
		/// Last built menu per regularity, replaced whole on each rebuild. It stays empty until
		/// PublishDockingPane or a map change runs, so label updates and RegisterSymbol find
		/// nothing before then.
		/// </summary>
		private readonly Dictionary<AssignerRegularity, MenuListNode> menusByRegularity
			= new Dictionary<AssignerRegularity, MenuListNode>();
		/// <summary>
		/// Fixed display order of regularities, filled once when the type is initialised, so later
		/// option changes are not seen.
		/// </summary>
		private static readonly AssignerRegularity[] MenuRegularities;
		static ConfigServiceStubLoader() {
			// The four level entries are always present, and each dry variant directly follows its
			// level. With all options off the array is ChannelLevel, StemBusLevel, AuxBusLevel,
			// MasterBusLevel; with only HasDryPaths on it holds eight entries; the remaining
			// option-gated regularities are appended after MasterBusDryLevel.
			MenuRegularities = new[] { AssignerRegularity.ChannelLevel }
				.Concat(Options.Options.HasDryPaths ? new[] { AssignerRegularity.ChannelDryLevel } : Enumerable.Empty<AssignerRegularity>())
				.Concat(new[] { AssignerRegularity.StemBusLevel })
				.Concat(Options.Options.HasDryPaths ? new[] { AssignerRegularity.StemBusDryLevel } : Enumerable.Empty<AssignerRegularity>())
				.Concat(new[] { AssignerRegularity.AuxBusLevel })
				.Concat(Options.Options.HasDryPaths ? new[] { AssignerRegularity.AuxBusDryLevel } : Enumerable.Empty<AssignerRegularity>())
				.Concat(new[] { AssignerRegularity.MasterBusLevel })
				.Concat(Options.Options.HasDryPaths ? new[] { AssignerRegularity.MasterBusDryLevel } : Enumerable.Empty<AssignerRegularity>())
				.Concat(Options.Options.HasMatrices ? new[] { AssignerRegularity.MatrixBusLevel } : Enumerable.Empty<AssignerRegularity>())
				.Concat(Options.Options.HasTalkbackPaths ? new[] { AssignerRegularity.TalkbackPath } : Enumerable.Empty<AssignerRegularity>())
				.Concat(Options.Options.HasSoloBussesAndChans ? new[] { AssignerRegularity.SoloBusLevel } : Enumerable.Empty<AssignerRegularity>())
				.Concat(Options.Options.HasTrackBusPaths ? new[] { AssignerRegularity.TrackBusLevel } : Enumerable.Empty<AssignerRegularity>())
				.Concat(Options.Options.HasMixMinusPaths ? new[] { AssignerRegularity.MixMinusPath } : Enumerable.Empty<AssignerRegularity>())
				.ToArray();
		}

		/// <summary>
		/// Wires both subscriptions but builds no menus; PublishDockingPane must be called for an
		/// initial tree.
		/// </summary>
		public ConfigServiceStubLoader(PathLabelsMonitor urlList) {
			pathLabels = urlList;
			SubscribeToPathLabelChanges();
			SubscribeToPathNumberMapChanges();
		}
		public event EventHandler queryCache;
		/// <summary>
		/// Builds every menu at once but, unlike the batched handlers, does not raise queryCache.
		/// </summary>
		public void PublishDockingPane() {
			RebuildAllMenus();
		}
		private void SubscribeToPathNumberMapChanges() {
			var name = GetType().Name + ".PathNumberMapChange";
			// Reported regularities are handed to the batcher, whose callback receives the
			// collected ones as an array; the event handler's lambda captures the batcher, so the
			// subscription keeps it alive.
			var batcher = new DockingPaneHelperStubLoader<AssignerRegularity>(
				name, Tracer, OnPathNumberMapChanged, BatchIntervalMilliseconds);
			PathNumMapViewModel.Instance.MapChanged += (sender, args) => batcher.LoadWindow(args.Regularity);
		}
		private void OnPathNumberMapChanged(AssignerRegularity[] regularities) {
			// Duplicates are removed only for the trace text; the handler rebuilds all menus
			// whatever regularities were reported.
			var distinct = regularities.Distinct().ToArray();
			if (Tracer.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information)) {
				Tracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
					"Handling {0} batched path number map changes across regularities: {1}.", regularities.Length,
						ProcessEventArgsStubLoader.DetachBookmark(distinct, false, true, " "));
			}
			// Rebuilding before raising the event means listeners that call RegisterSymbol get the
			// new cached menus.
			RebuildAllMenus();
			RaiseMenusChanged();
		}
		private void SubscribeToPathLabelChanges() {
			var name = GetType().Name + ".PathLabelChange";
			var batcher = new DockingPaneHelperStubLoader<PathSpecifierEventArgs>(
				name, Tracer, OnPathLabelsChanged, BatchIntervalMilliseconds);
			pathLabels.PathLabelChanged += (sender, args) => batcher.LoadWindow(args);
		}
		private void OnPathLabelsChanged(PathSpecifierEventArgs[] changes) {
			Tracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
				"Handling {0} batched path label changes.",  changes.Length);
			// Each change is applied in place to the cached menu instead of through a rebuild.
			foreach (var change in changes) {
				UpdatePathLabel(change.Regularity, change.Regular);
			}
			RaiseMenusChanged();
		}
		private void UpdatePathLabel(AssignerRegularity regularity, int regular) {
			// The label is read from the monitor at handling time, not from the event, so a batch
			// sees the current label; it may be null and is passed on as is.
			var label = pathLabels.GetPathLabel(regularity, regular);
			MenuListNode menu;
			// Changes for a regularity with no cached menu yet are dropped.
			if (menusByRegularity.TryGetValue(regularity, out menu)) {
				menu.UpdatePathSelectContextDisplay(regular, label);
			}
		}
		/// <summary>
		/// Falls back to the display number in invariant culture, so an unlabelled path shown as 7
		/// is listed as "7".
		/// </summary>
		private string GetPathLabelOrNumber(AssignerRegularity regularity, int regular, int displayNumber)
			=> pathLabels.GetPathLabel(regularity, regular)
				?? displayNumber.ToString(CultureInfo.InvariantCulture);

		/// <summary>
		/// Creates a new root on every call and attaches the cached regularity nodes in
		/// MenuRegularities order, skipping regularities never built or whose node has no children.
		/// The same cached node objects are attached to each new root.
		/// </summary>
		public MenuListNode RegisterSymbol() {
			var menu = ClientLayoutStubLoader.AllocateCommand("Path Functions");
			MenuListNode node;
			foreach (var regularity in MenuRegularities) {
				if (menusByRegularity.TryGetValue(regularity, out node) && node.ReadOnlyChildren.Count > 0) {
					menu.AddChild(node);
				}
			}
			return menu;
		}
		private void RebuildAllMenus() {
			foreach (var regularity in MenuRegularities) {
				RebuildMenu(regularity);
			}
		}

		private void RebuildMenu(AssignerRegularity regularity) {
			// Keeps regularities outside MenuRegularities, such as ones whose option is off, from
			// getting a menu.
			if (!MenuRegularities.Contains(regularity)) {
				return;
			}
			var menu = ClientLayoutStubLoader.AllocateCommand(regularity.LongLabel());
			// Both tables come from the path number map viewer at rebuild time; later map changes
			// reach the menu only through another rebuild.
			var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
			var visibleNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
			var count = visibleNumbers.Count;
			// Position index (1-based) picks a display number, and that display
			// number is then mapped to the path's regular.
			for (var index = 1; index <= count; index++) {
				// With visible display numbers [4, 1, 2], index 1 picks display 4, which
				// displayToRegular maps to a regular, say 9; the path menu is then named with path
				// 9's label, or "4" if it has none.
				var displayNumber = visibleNumbers[index - 1];
				var pathRegular = displayToRegular[displayNumber];
				var label = GetPathLabelOrNumber(regularity, pathRegular, displayNumber);
				var pathMenu = ClientLayoutStubLoader.AllocateCommand(label);
				// Mute is added for every path; every later item depends on an
				// ImageEditorStubLoader check on the regularity being built.
				var muteItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Mute", "FaderMute", regularity,
					pathRegular, 0, AssignerFunctionLocation.Menu, true, label + ": Mute", "");
				pathMenu.AddChild(new FunctionMenuListNode(muteItem));
				if (ImageEditorStubLoader.ResolveXmlFile(regularity)) {
					var toneItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Tone", "Tone", regularity,
					pathRegular, 0, AssignerFunctionLocation.Menu, true, label + ": Tone", "");
					pathMenu.AddChild(new FunctionMenuListNode(toneItem));
					var identItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Ident", "Ident", regularity,
					pathRegular, 0, AssignerFunctionLocation.Menu, true, label + ": Ident", "");
					pathMenu.AddChild(new FunctionMenuListNode(identItem));
					var talkbackItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Talkback", "Talkback", regularity,
					pathRegular, 0, AssignerFunctionLocation.Menu, true, label + ": Talkback", "");
					pathMenu.AddChild(new FunctionMenuListNode(talkbackItem));
				}
				if (ImageEditorStubLoader.LoadImage(regularity)) {
					var inputItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Input A/B", "SourceInToggle", regularity,
					pathRegular, 0, AssignerFunctionLocation.Menu, true, label + ": Input A/B", "");
					pathMenu.AddChild(new FunctionMenuListNode(inputItem));
				}
				if (ImageEditorStubLoader.CloseDirectory(regularity)) {
					MiscAssignerArgs.SoftKeyFunctionMenuItem insertItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Insert",
						"InsertInA", regularity, pathRegular, 0, AssignerFunctionLocation.Menu, true, label + ": Insert", "");
					pathMenu.AddChild(new FunctionMenuListNode(insertItem));
					// InsertB is only offered together with Insert, because its check sits inside
					// the Insert block.
					if (ImageEditorStubLoader.ReplaceDatabase(regularity)) {
						var insertBItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem("InsertB", "InsertInB", regularity,
						pathRegular, 0, AssignerFunctionLocation.Menu, true, label + ": InsertB", "");
						pathMenu.AddChild(new FunctionMenuListNode(insertBItem));
					}
				}
				if (ImageEditorStubLoader.AddTemplate(regularity)) {
					var outputMuteItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Output Mute", "OutputMute", regularity,
					pathRegular, 0, AssignerFunctionLocation.Menu, true, label + ": Output Mute", "");
					pathMenu.AddChild(new FunctionMenuListNode(outputMuteItem));
				}
				// Collects up to five route-in submenus and is attached to the path menu only if
				// at least one was added.
				var routingMenu = ClientLayoutStubLoader.AllocateCommand("Routing");
				if (ImageEditorStubLoader.CleanDomain(regularity)) {
					var masterMenu = ClientLayoutStubLoader.AllocateCommand("Master Route In");
					// Route targets come from the master bus map, not from the regularity being
					// built.
					var masterDisplayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.MasterBusLevel);
					var masterVisible = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.MasterBusLevel);
#pragma warning disable S3013 // False positive.
					foreach (var routeDisplay in masterVisible) {
						var routeRegular = masterDisplayToRegular[routeDisplay];
						// Leaves out routing a path into itself: building the MasterBusLevel menu
						// for master regular 5 omits the master 5 entry, yet a channel with
						// regular 5 still lists master 5.
						if (AssignerRegularity.MasterBusLevel != regularity || routeRegular != pathRegular) {
							var routeLabel = GetPathLabelOrNumber(AssignerRegularity.MasterBusLevel, routeRegular, routeDisplay);
							// The item carries both the source path's regular and the target's
							// regular, and its display text joins the two labels with ": ".
							var routeItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem(routeLabel, "PerMasterRouteIn", regularity, pathRegular, routeRegular,
							AssignerFunctionLocation.Menu, true, label + ": " + routeLabel, "");
							masterMenu.AddChild(new FunctionMenuListNode(routeItem));
						}
					}
#pragma warning restore S3013
					// An empty submenu, as when no master bus is visible or the only one is the
					// path itself, is not attached.
					if (masterMenu.HasSubMenu) {
						routingMenu.AddChild(masterMenu.FragmentNodeItems(cancelInitialized));
					}
				}
				if (ImageEditorStubLoader.ExitResource(regularity)) {
					var stemMenu = ClientLayoutStubLoader.AllocateCommand("Stem Route In");
					var stemDisplayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.StemBusLevel);
					var stemVisible = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.StemBusLevel);
#pragma warning disable S3013 // False positive.
					// Same pattern as the master route-in block, against the stem bus map with
					// PerStemRouteIn items.
					foreach (var routeDisplay in stemVisible) {
						var routeRegular = stemDisplayToRegular[routeDisplay];
						if (AssignerRegularity.StemBusLevel != regularity || routeRegular != pathRegular) {
							var routeLabel = GetPathLabelOrNumber(AssignerRegularity.StemBusLevel, routeRegular, routeDisplay);
							var routeItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem(routeLabel, "PerStemRouteIn", regularity, pathRegular, routeRegular,
							AssignerFunctionLocation.Menu, true, label + ": " + routeLabel, "");
							stemMenu.AddChild(new FunctionMenuListNode(routeItem));
						}
					}
#pragma warning restore S3013
					if (stemMenu.HasSubMenu) {
						routingMenu.AddChild(stemMenu.FragmentNodeItems(cancelInitialized));
					}
				}
				if (ImageEditorStubLoader.EnableWindow(regularity)) {
					var auxMenu = ClientLayoutStubLoader.AllocateCommand("Aux Route In");
					var auxDisplayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.AuxBusLevel);
					var auxVisible = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.AuxBusLevel);
#pragma warning disable S3013 // False positive.
					// Same pattern against the aux bus map with PerAuxRouteIn items.
					foreach (var routeDisplay in auxVisible) {
						var routeRegular = auxDisplayToRegular[routeDisplay];
						if (AssignerRegularity.AuxBusLevel != regularity || routeRegular != pathRegular) {
							var routeLabel = GetPathLabelOrNumber(AssignerRegularity.AuxBusLevel, routeRegular, routeDisplay);
							var routeItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem(routeLabel, "PerAuxRouteIn", regularity, pathRegular, routeRegular,
							AssignerFunctionLocation.Menu, true, label + ": " + routeLabel, "");
							auxMenu.AddChild(new FunctionMenuListNode(routeItem));
						}
					}
#pragma warning restore S3013
					if (auxMenu.HasSubMenu) {
						routingMenu.AddChild(auxMenu.FragmentNodeItems(cancelInitialized));
					}
				}
				if (ImageEditorStubLoader.ConnectProject(regularity)) {
					var mixMinusMenu = ClientLayoutStubLoader.AllocateCommand("Mix Minus Route In");
					var mixMinusDisplayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.MixMinusPath);
					var mixMinusVisible = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.MixMinusPath);
#pragma warning disable S3013 // False positive.
					// Same pattern against the mix-minus map with PerMixMinusRouteIn items.
					foreach (var routeDisplay in mixMinusVisible) {
						var routeRegular = mixMinusDisplayToRegular[routeDisplay];
						if (AssignerRegularity.MixMinusPath != regularity || routeRegular != pathRegular) {
							var routeLabel = GetPathLabelOrNumber(AssignerRegularity.MixMinusPath, routeRegular, routeDisplay);
							var routeItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem(routeLabel, "PerMixMinusRouteIn", regularity, pathRegular, routeRegular,
							AssignerFunctionLocation.Menu, true, label + ": " + routeLabel, "");
							mixMinusMenu.AddChild(new FunctionMenuListNode(routeItem));
						}
					}
#pragma warning restore S3013
					if (mixMinusMenu.HasSubMenu) {
						routingMenu.AddChild(mixMinusMenu.FragmentNodeItems(cancelInitialized));
					}
				}
				if (ImageEditorStubLoader.CheckEmulator(regularity)) {
					var trackMenu = ClientLayoutStubLoader.AllocateCommand("Track Route In");
					var trackDisplayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.TrackBusLevel);
					var trackVisible = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.TrackBusLevel);
#pragma warning disable S3013 // False positive.
					// Same pattern against the track bus map with PerTrackBusRouteIn items.
					foreach (var routeDisplay in trackVisible) {
						var routeRegular = trackDisplayToRegular[routeDisplay];
						if (AssignerRegularity.TrackBusLevel != regularity || routeRegular != pathRegular) {
							var routeLabel = GetPathLabelOrNumber(AssignerRegularity.TrackBusLevel, routeRegular, routeDisplay);
							var routeItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem(routeLabel, "PerTrackBusRouteIn", regularity, pathRegular, routeRegular,
							AssignerFunctionLocation.Menu, true, label + ": " + routeLabel, "");
							trackMenu.AddChild(new FunctionMenuListNode(routeItem));
						}
					}
#pragma warning restore S3013
					if (trackMenu.HasSubMenu) {
						routingMenu.AddChild(trackMenu.FragmentNodeItems(cancelInitialized));
					}
				}
				// A path whose regularity passes none of the routing checks gets no Routing entry.
				if (routingMenu.HasSubMenu) {
					pathMenu.AddChild(routingMenu);
				}
				menu.AddChild(pathMenu);
			}
			// Stores the FragmentNodeItems result, not the built menu itself, replacing the
			// previous entry; with no visible paths nothing was added, and RegisterSymbol skips a
			// stored node that has no children.
			menusByRegularity[regularity] = menu.FragmentNodeItems(cancelInitialized);
		}
		private void RaiseMenusChanged() {
			// Copying the delegate to a local first means a handler removed between the null check
			// and the call cannot cause a null invocation.
			var handler = this.queryCache;
			handler?.Invoke(this, EventArgs.Empty);
		}
	}
}
