/*
 * Builds and maintains soft key menus for path selection, input selection and channel view, keyed
 * by assigner regularity. The constructor subscribes to path label changes from nameHandle and to
 * path number map changes from PathNumMapViewModel, each through its own batch processor, so a
 * burst of changes is handled as one array. Rebuilt per-regularity nodes are kept in idMap, from
 * which ResolveConfig assembles the Path Select menu, while SearchPath builds Path Functions on
 * demand. FormatIcon must be called to fill idMap at first, and every handled batch ends by
 * raising previousUserData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.SoftKeys;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
#pragma warning disable 169,414

namespace ViewModel
{
	// -----------------------------------------------------------------------
	/// <summary>
	/// Converts PRIRORA path keys and their assignments into soft key display values.
	/// </summary>
	// -----------------------------------------------------------------------
	internal sealed class MemoryHelperPaneSite : AssemblyContextPaneSite
	{
		// ========================================
		// Constants
		// ========================================
		public const int idInstance = 12;
		/// <summary>
		/// Passed as the last constructor argument to both batch processors, the one for path
		/// number map changes and the one for path label changes.
		/// </summary>
		private const int userDataAvailable = 500;

		// ========================================
		// Private Fields
		// ========================================
		private readonly ComponentSitePaneSite nameHandle;

		/// <summary>
		/// Holds the latest menu built by DeployMenuItem for each regularity in firstOptions; each
		/// rebuild stores a new node, so a menu returned earlier by ResolveConfig keeps the node it
		/// was given, and HideMemory only updates the current one.
		/// </summary>
		private readonly Dictionary<AssignerRegularity, SoftKeyFunctionMenuNode> idMap
			= new Dictionary<AssignerRegularity, SoftKeyFunctionMenuNode>();

		/// <summary>
		/// Channel View menu, built on the first SearchPath call and reused by every later call.
		/// </summary>
		private SoftKeyFunctionMenuNode dataMap;
		/// <summary>
		/// Input Select node from the latest SearchPath call; it stays null until SearchPath runs,
		/// and HideMemory skips input select label updates while it is null.
		/// </summary>
		private SoftKeyFunctionMenuNode lastCategory;

		// ========================================
		// Public Events
		// ========================================
		public event EventHandler previousUserData;

		// ========================================
		// Private Static Fields
		// ========================================
		private static readonly SeverityTraceSource containerInstance = SeverityTraceSource.RebuildNode<MemoryHelperPaneSite>(true);

		/// <summary>
		/// Routing entries of the Channel View menu, as display name to function name pairs, all
		/// bound to the focused strip.
		/// </summary>
		private static readonly Dictionary<string, string> firstVersion = new Dictionary<string, string>
		                                                                         {
		                                                                         	{ "Mute Groups", "SelectMG" },
		                                                                         	{ "VCA", "SelectVCA" },
		                                                                         	{ "Fader/TB", "SelectFader" },
		                                                                         	{ "Master", "SelectMaster" },
		                                                                         	{ "Stem", "SelectStem" },
		                                                                         	{ "Aux", "SelectAux" },
		                                                                         };

		/// <summary>
		/// Processing entries of the Channel View menu, in the same display name to function name
		/// form.
		/// </summary>
		private static readonly Dictionary<string, string> nameLength = new Dictionary<string, string>
		                                                                       {
		                                                                       	{ "EQ", "SelectEQ" },
		                                                                       	{ "Dynamics", "SelectDynamics" },
		                                                                       	{ "Pan", "SelectPanner" },
		                                                                       	{ "Time", "SelectAllPassDelay" },
		                                                                       	{ "Insert A", "SelectInsertA" },
		                                                                       	{ "Insert B", "SelectInsertB" },
		                                                                       };

		/// <summary>
		/// Input source keys added under every path of the Input Select pages.
		/// </summary>
		private static readonly Dictionary<string, string> namesList = new Dictionary<string, string>
		                                                                      {
		                                                                      	{ "Input A", "SourceAIn" },
		                                                                      	{ "Input B", "SourceBIn" },
		                                                                      };

		// These are the regularities we care about for our soft keys.
		private static readonly AssignerRegularity[] firstOptions = new[]
		                                                                   {
		                                                                   	AssignerRegularity.Master,
		                                                                   	AssignerRegularity.Master2,
		                                                                   	AssignerRegularity.Aux,
		                                                                   	AssignerRegularity.Aux2,
		                                                                   	AssignerRegularity.MixBus,
		                                                                   	AssignerRegularity.MixBus2,
		                                                                   	AssignerRegularity.FaderMix,
		                                                                   	AssignerRegularity.FaderMix2,
		                                                                   	AssignerRegularity.Vca,
		                                                                   	AssignerRegularity.Mute,
		                                                                   	AssignerRegularity.Vca2,
		                                                                   };

		// These are the regularities offered in the input select menu.
		private static readonly AssignerRegularity[] activeCancel = new[]
		                                                                   {
		                                                                   	AssignerRegularity.Master,
		                                                                   	AssignerRegularity.Master2,
		                                                                   };

		// ========================================
		// Construction
		// ========================================
		public MemoryHelperPaneSite(ComponentSitePaneSite childHandler)
			: base()
		{
			// CleanReference subscribes to an event on nameHandle, so the field has to be assigned
			// first.
			nameHandle = childHandler;

			// Only subscriptions happen here; idMap stays empty until FormatIcon is called.
			CleanReference();
			ChangeNetwork();
		}

		// ========================================
		// Public Methods
		// ========================================
		public void FormatIcon()
		{
			// Runs before ShowStub, whose label lookups go through nameHandle.AttachAssistant.
			nameHandle.RebuildStore(firstOptions);
			ShowStub();
		}

		// Batches consecutive reassignments of path numbers to regularities.
		private void ChangeNetwork()
		{
			// Map changes are queued per regularity and handed to CleanTeltanex as an array, so a
			// burst of renumbering costs one rebuild pass.
			var batchProcessor = new MemoryScopePaneSite<AssignerRegularity>(
				GetType().Name + ".PathNumberMapChange",
				(System.Diagnostics.TraceSource)containerInstance,
				CleanTeltanex,
				userDataAvailable);
			// Only the regularity of each map change is queued, because the whole regularity is
			// rebuilt rather than single paths.
			PathNumMapViewModel.Instance.MapChanged += (sender, args) => batchProcessor.DisableNode(args.Regularity);
		}

		// Rebuilds the soft keys of the regularities whose path number map changed.
		private void CleanTeltanex(AssignerRegularity[] childHandler)
		{
			// Duplicates collapse here, so a batch of Aux, Aux, Vca rebuilds Aux and Vca once each
			// while the trace still reports 3 changes.
			var batchedModified = childHandler.Distinct().ToArray();
			// The check avoids formatting the regularity list with DetachMenu when information
			// tracing is off.
			if (((System.Diagnostics.TraceSource)containerInstance).Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
			{
				((System.Diagnostics.TraceSource)containerInstance).TraceEvent(
					System.Diagnostics.TraceEventType.Information,
					0,
					"Handling {0} batched path number map changes across regularities: {1}.",
					childHandler.Length,
					batchedModified.DetachMenu(false));
			}

			foreach (var regularity in batchedModified)
			{
				// Regularities outside firstOptions are ignored by DeployMenuItem.
				DeployMenuItem(regularity);
			}

			// Listeners are notified once per batch, after every rebuild is done.
			ExtractFunction();
		}

		// Batches changes of path labels.
		private void CleanReference()
		{
			var batchProcessor = new MemoryScopePaneSite<PathSpecifierEventArgs>(
				GetType().Name + ".PathLabelChange",
				(System.Diagnostics.TraceSource)containerInstance,
				NavigateActivator,
				userDataAvailable);
			// Each label change event is queued whole, so its Regularity and Regular are available
			// when the batch is handled.
			nameHandle.containerInstance += (sender, args) => batchProcessor.DisableNode(args);
		}

		// Receives a batch of path label changes.
		private void NavigateActivator(PathSpecifierEventArgs[] childHandler)
		{
			((System.Diagnostics.TraceSource)containerInstance).TraceEvent(
				System.Diagnostics.TraceEventType.Information,
				0,
				"Handling {0} batched path label changes.",
				childHandler.Length);

			foreach (var change in childHandler)
			{
				// Changes are applied in arrival order without deduplication; a repeated change to
				// one path reads the same current label again.
				HideMemory(change.Regularity, change.Regular);
			}

			// As with map changes, one notification per batch.
			ExtractFunction();
		}

		// Changes the display name of the soft keys of a path whose label changed.
		private void HideMemory(AssignerRegularity childHandler, int sessionPosition)
		{
			// The label is read from nameHandle rather than taken from the event, and is passed on
			// as returned, without the display number fallback of ExtractPartition.
			var label = nameHandle.AttachAssistant(childHandler, sessionPosition);
			SoftKeyFunctionMenuNode node;
			// A regularity with no idMap entry, because FormatIcon has not run or it is outside
			// firstOptions, gets no path select update.
			if (idMap.TryGetValue(childHandler, out node))
			{
				node.UpdatePathSelectDisplayName(sessionPosition, label);
			}

			// Only Master and Master2 appear in the Input Select menu, so other regularities have
			// nothing to update there.
			if (activeCancel.Contains(childHandler) && lastCategory != null)
			{
				lastCategory.UpdateInputSelectDisplayName(childHandler, sessionPosition, label);
			}
		}

		// Gets the path label, falling back to the display number.
		private string ExtractPartition(AssignerRegularity childHandler, int sessionPosition, int idInstance)
		{
			// Example: with no label for regular 5 shown as display number 3, the key reads "3";
			// the invariant culture keeps the digits independent of locale.
			return nameHandle.AttachAssistant(childHandler, sessionPosition) ?? idInstance.ToString(CultureInfo.InvariantCulture);
		}

		// Builds the path functions soft key for path select view mode.
		public SoftKeyFunctionMenuNode SearchPath()
		{
			var softKeys = AssemblyContextPaneSite.DisableBookmark("Path Functions");

			// A fresh Input Select node replaces the previous one on every call, so later label
			// updates go to the menu built last.
			lastCategory = AssemblyContextPaneSite.DisableBookmark("Input Select");
			foreach (var node in activeCancel.Select(ShowDockingPane))
			{
				lastCategory.AddChild(node);
			}

			softKeys.AddChild(lastCategory);

			// ClearTextFile uses only static data, so the cached node stays valid across calls.
			if (dataMap == null)
			{
				dataMap = ClearTextFile();
			}

			softKeys.AddChild(dataMap);

			return softKeys;
		}

		// Builds the input selects page that enables the focused fader receiving the
		// selected input.
		private SoftKeyFunctionMenuNode ShowDockingPane(AssignerRegularity childHandler)
		{
			var menu = AssemblyContextPaneSite.DisableBookmark(childHandler.LongLabel());

			// Display numbers decide which paths are shown and in what order, while regular
			// numbers identify the path in labels and items.
			var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(childHandler);
			var visibleNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(childHandler);
			// Pages hold up to 12 paths: with 30 visible numbers, start takes 0, 12 and 24, giving
			// pages "1-12", "13-24" and "25-30"; with none, the menu gets no pages.
			for (int count = visibleNumbers.Count, start = 0; start < count; start += idInstance)
			{
				var end = start + 12;
				var first = start + 1;
				var last = Math.Min(count, end);
				var pageName = first + "-" + last;
				var page = AssemblyContextPaneSite.DisableBookmark(pageName);

				for (var index = first; index <= last; index++)
				{
					// index is one-based to match the page names, hence the minus one when reading
					// the list.
					var displayNumber = visibleNumbers[index - 1];
					var regular = displayToRegular[displayNumber];
					var label = ExtractPartition(childHandler, regular, displayNumber);
					var pathNode = AssemblyContextPaneSite.DisableBookmark(label);

					foreach (var source in namesList)
					{
						// Each path gets one child per namesList entry, carrying the regular
						// number and the path label.
						pathNode.AddChild(
							new SoftKeyFunctionMenuNode(
							new SoftKeyFunctionMenuItem(
							source.Key,
							source.Value,
							childHandler,
							regular,
							0,
							AssignerFunctionLocation.PathSelectSoftKeys,
							true,
							label)));
					}

					page.AddChild(pathNode);
				}

				menu.AddChild(page);
			}

			return menu;
		}

		private static SoftKeyFunctionMenuNode ClearTextFile()
		{
			// Channel view items target the focused strip, so they carry no path number.
			const AssignerRegularity regularity = AssignerRegularity.FocusedStrip;
			var channelView = AssemblyContextPaneSite.DisableBookmark("Channel View");
			var routing = AssemblyContextPaneSite.DisableBookmark("Routing");

			foreach (var h in firstVersion)
			{
				routing.AddChild(
					new SoftKeyFunctionMenuNode(
					new SoftKeyFunctionMenuItem(h.Key, h.Value, regularity, 0, 0, AssignerFunctionLocation.StripSoftKeys, false, "")));
			}

			channelView.AddChild(routing);

			var processing = AssemblyContextPaneSite.DisableBookmark("Processing");
			foreach (var h in nameLength)
			{
				processing.AddChild(
					new SoftKeyFunctionMenuNode(
					new SoftKeyFunctionMenuItem(h.Key, h.Value, regularity, 0, 0, AssignerFunctionLocation.StripSoftKeys, false, "")));
			}

			channelView.AddChild(processing);

			return channelView;
		}

		// Builds the path select menu.
		public SoftKeyFunctionMenuNode ResolveConfig()
		{
			var softKeys = AssemblyContextPaneSite.DisableBookmark("Path Select");

			SoftKeyFunctionMenuNode node;
			foreach (var regularity in firstOptions)
			{
				// Regularities never rebuilt, or with no visible numbers, are left out; the order
				// follows firstOptions, not idMap.
				if (idMap.TryGetValue(regularity, out node) && node.Children.Count > 0)
				{
					softKeys.AddChild(node);
				}
			}

			return softKeys;
		}

		// Rebuilds the soft keys of all regularities that care about path label and/or display number.
		private void ShowStub()
		{
			foreach (var regularity in firstOptions)
			{
				DeployMenuItem(regularity);
			}
		}

		private void DeployMenuItem(AssignerRegularity childHandler)
		{
			// Map changes can arrive for any regularity, and this keeps idMap limited to
			// firstOptions.
			if (!firstOptions.Contains(childHandler))
			{
				return;
			}

			var candidate = AssemblyContextPaneSite.DisableBookmark(childHandler.LongLabel());

			var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(childHandler);
			var visibleNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(childHandler);
			// Same 12-per-page split as in ShowDockingPane; 12 visible numbers give the single
			// page "1-12".
			for (int count = visibleNumbers.Count, start = 0; start < count; start += 12)
			{
				var end = start + 12;
				var first = start + 1;
				var last = Math.Min(count, end);
				var pageName = first + "-" + last;
				var page = AssemblyContextPaneSite.DisableBookmark(pageName);

				for (var index = first; index <= last; index++)
				{
					var displayNumber = visibleNumbers[index - 1];
					var regular = displayToRegular[displayNumber];
					var label = ExtractPartition(childHandler, regular, displayNumber);
					// The label serves as both key name and last argument; every item shares the
					// Follow.IsMasterSelectedPath function and differs by its regular number.
					var item = new SoftKeyFunctionMenuItem(
						label,
						"Follow.IsMasterSelectedPath",
						childHandler,
						regular,
						0,
						AssignerFunctionLocation.StripSoftKeys,
						true,
						label);
					page.AddChild(new SoftKeyFunctionMenuNode(item));
				}

				candidate.AddChild(page);
			}

			// Replaces any earlier node for the regularity instead of merging into it.
			idMap[childHandler] = candidate;
		}

		// ========================================
		// Private methods
		// ========================================
		private void ExtractFunction()
		{
			// Copying the delegate first means a listener removed after the null check cannot
			// leave a null to invoke.
			var handler = previousUserData;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
