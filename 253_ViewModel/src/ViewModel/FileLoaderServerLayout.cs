/*
 * Builds the soft-key menu trees for path selection, input selection and the channel view, and
 * keeps path entries labelled with the current path labels. The constructor subscribes at once to
 * path label changes and path number map changes; each source feeds a batcher whose handler
 * receives an array of the collected events. Label changes relabel existing nodes in place, while
 * map changes rebuild whole per-regularity path select menus. ClearMenu registers the label
 * controls and fills pathSelectMenus, which FreeNode then assembles; ExitComponent builds the
 * input select and channel view trees. Both handlers finish by raising the firstName event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.SoftKeys;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    internal sealed class FileLoaderServerLayout : TeltanexSerializerServerLayout
    {
        /// <summary>
        /// Subscriptions start here, before ClearMenu, so handlers can run while pathSelectMenus is
        /// empty and inputSelectMenu is null; UpdatePathLabel tolerates both through TryGetValue
        /// and the null check.
        /// </summary>
        public FileLoaderServerLayout(PathLabelsMonitor pathLabelsMonitor)
        {
            this.pathLabelsMonitor = pathLabelsMonitor;
            SubscribePathLabelChanges();
            SubscribeMapChanges();
        }
        private const int batchInterval = 500; //PathLabelChanged normally has a high frequency of events - in bursts where many path labels are updated
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("PathSoftKeyMenuBuilder", true);
        /// <summary>
        /// Passed to FragmentNodeItems for every per-regularity path select menu and every input
        /// select menu, so both kinds of menu are treated alike.
        /// </summary>
        public const int lastUri = 12;

        /// <summary>
        /// The Options flags are read once, when the type is first used, so the regularity arrays
        /// do not follow later changes to those flags.
        /// </summary>
        static FileLoaderServerLayout()
        {
            //a mapping between menu names and commands for the left side menu
            routingCommands = new Dictionary<string, string>
            {
                {"Mute Groups", "SelectMG"},
                {"VCA", "SelectVCA"},
                {"Fader/TB", "SelectFader"},
                {"Master", "SelectMaster"},
                {"Stem", "SelectStem"},
                {"Aux", "SelectAux"}
            };

            //a mapping between menu names and commands for the right side menu
            processingCommands = new Dictionary<string, string>
            {
                {"EQ", "SelectEQ"},
                {"Dynamics", "SelectDynamics"},
                {"Pan", "SelectPanner"},
                {"Time", "SelectAllPassDelay"},
                {"Insert A", "SelectInsertA"},
                {"Insert B", "SelectInsertB"},
            };

            // Every visible path in an input select menu gets one child entry for each pair in
            // this table.
            inputCommands = new Dictionary<string, string>
            {
                {"Input A", "SourceAIn"},
                {"Input B", "SourceBIn"},
            };

            // Each stage adds to the previous one, and the order of the final array is the order
            // in which FreeNode adds groups. ModBus, ES_Talkback, Meter and Dynamics are always
            // present, while APRProst, DryPath, StudioA and TestOscillators appear only with
            // HasDryPaths.
            var basePathRegularities = Enumerable.Empty<AssignerRegularity>().Concat(new[] { AssignerRegularity.ModBus });
            var dryMenuRegularities = basePathRegularities.Concat((Options.Options.HasDryPaths) ? new[] { AssignerRegularity.APRProst } : Enumerable.Empty<AssignerRegularity>()).Concat(new[] { AssignerRegularity.ES_Talkback });
            var outputMenuRegularities = dryMenuRegularities.Concat((Options.Options.HasDryPaths) ? new[] { AssignerRegularity.DryPath } : Enumerable.Empty<AssignerRegularity>()).Concat(new[] { AssignerRegularity.Meter });
            var inputMenuRegularities = outputMenuRegularities.Concat((Options.Options.HasDryPaths) ? new[] { AssignerRegularity.StudioA } : Enumerable.Empty<AssignerRegularity>()).Concat(new[] { AssignerRegularity.Dynamics });

            // Example: with every option flag false, pathRegularities is ModBus, ES_Talkback,
            // Meter, Dynamics. The intermediate sequences are used only to build this array.
            pathRegularities = inputMenuRegularities.Concat((Options.Options.HasDryPaths) ? new[] { AssignerRegularity.TestOscillators } : Enumerable.Empty<AssignerRegularity>())
                .Concat((Options.Options.HasMatrices) ? new[] { AssignerRegularity.Matrix } : Enumerable.Empty<AssignerRegularity>())
                .Concat((Options.Options.HasTalkbackPaths) ? new[] { AssignerRegularity.Talkback } : Enumerable.Empty<AssignerRegularity>())
                .Concat((Options.Options.HasSoloBussesAndChans) ? new[] { AssignerRegularity.SoloPath } : Enumerable.Empty<AssignerRegularity>())
                .Concat((Options.Options.HasTrackBusPaths) ? new[] { AssignerRegularity.TrackStudio } : Enumerable.Empty<AssignerRegularity>())
                .Concat((Options.Options.HasMixMinusPaths) ? new[] { AssignerRegularity.ProstA } : Enumerable.Empty<AssignerRegularity>())
                .ToArray();

            var forInputsBase = Enumerable.Empty<AssignerRegularity>().Concat(new[] { AssignerRegularity.ModBus });

            // ModBus, plus APRProst when HasDryPaths is set; both also belong to pathRegularities,
            // so their paths get label controls.
            inputSelectRegularities = Enumerable.Concat(forInputsBase, (Options.Options.HasDryPaths) ? new[] {AssignerRegularity.APRProst} :
                            Enumerable.Empty<AssignerRegularity>()).ToArray();
        }

        /// <summary>
        /// The monitor allows its controls to be built only once, so a second call throws
        /// InvalidOperationException before any menu is rebuilt.
        /// </summary>
        public void ClearMenu()
        {
            pathLabelsMonitor.BuildPathLabelAssignerControls(pathRegularities);
            BuildAllPathSelectMenus();
        }

        private void SubscribeMapChanges()
        {
            // The runtime type name becomes part of the batcher name used in tracing.
            var name = GetType().Name + ".PathNumberMapChange";
            var batcher = new CommandTypeServerLayout<AssignerRegularity>(name, traceSource, HandleMapChanges, batchInterval);
            PathNumMapViewModel.Instance.MapChanged += (sender, e) => batcher.ExitActivator(e.Regularity);
        }

        private void HandleMapChanges(AssignerRegularity[] changedRegularities)
        {
            // A batch can repeat a regularity; for example [ModBus, ModBus, Meter] gives two
            // rebuilds, while the trace still reports three changes.
            AssignerRegularity[] regularities = changedRegularities.Distinct().ToArray();

            // The check spares building the formatted regularity list when information tracing is
            // off.
            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path number map changes across regularities: {1}.",
                    new object[] {changedRegularities.Length, ToolboxOptionsServerLayout.SearchPartition(regularities, false, true)});
            }

            foreach (AssignerRegularity regularity in regularities)
            {
                // A rebuild replaces the dictionary entry, so a tree obtained earlier from
                // FreeNode still holds the old node.
                BuildPathSelectMenu(regularity);
            }

            // Raised once per batch rather than once per regularity.
            OnMenuChanged();
        }

        private void SubscribePathLabelChanges()
        {
            var name = GetType().Name + ".PathLabelChange";
            var batcher = new CommandTypeServerLayout<PathSpecifierEventArgs>(name, traceSource, HandleLabelChanges, batchInterval);
            pathLabelsMonitor.PathLabelChanged += (sender, e) => batcher.ExitActivator(e);
        }

        private void HandleLabelChanges(PathSpecifierEventArgs[] changes)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path label changes.", new object[] {changes.Length});
            // No Distinct here, so a path repeated in a batch is relabelled once per occurrence
            // with the same cached label.
            foreach (PathSpecifierEventArgs ax in changes)
            {
                UpdatePathLabel(ax.Regularity, ax.Regular);
            }

            OnMenuChanged();
        }

        /// <summary>
        /// Update data in the menu tree based on the regularity and regular of a changed path
        /// </summary>
        /// <param name="regularity">The path's <see cref="AssignerRegularity"/></param>
        /// <param name="regular">The path number</param>
        private void UpdatePathLabel(AssignerRegularity regularity, int regular)
        {
            // The label is read from the monitor's cache rather than from the event, so the latest
            // stored value is applied.
            string pathName = pathLabelsMonitor.GetPathLabel(regularity, regular);
            SoftKeyFunctionMenuNode branch;
            if (pathSelectMenus.TryGetValue(regularity, out branch))
            {
                // Sets ContextDisplay, not DisplayName, on every node in this regularity's tree
                // whose item has the given regular.
                branch.UpdatePathSelectDisplayName(regular, pathName);
            }
            // inputSelectMenu stays null until ExitComponent has run. The update renames each node
            // that directly holds a child item with this regularity and regular, which is the
            // per-path menu whose children were built from inputCommands.
            if (inputSelectRegularities.Contains(regularity) && inputSelectMenu != null)
            {
                inputSelectMenu.UpdateInputSelectDisplayName(regularity, regular, pathName);
            }
        }

        /// <summary>
        /// If no label is cached, the display number is used instead, formatted with the invariant
        /// culture; for example, an unlabelled path shown as display 3 gets the text "3".
        /// </summary>
        private string GetPathLabelOrNumber(AssignerRegularity regularity, int regular, int displayNumber)
        {
            return pathLabelsMonitor.GetPathLabel(regularity, regular) ??
                   displayNumber.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the <see cref="SoftKeyFunctionMenuNode"/> tree holding the input select and channel view menus.
        /// </summary>
        public SoftKeyFunctionMenuNode ExitComponent()
        {
            // inputSelectMenu is rebuilt on every call, and the new node replaces the one
            // UpdatePathLabel writes to; channelViewMenu is built only once and then reused.
            var visual = FormatDialog("Path Functions");
            inputSelectMenu = FormatDialog("Input Select");

            foreach (SoftKeyFunctionMenuNode pathMenu in inputSelectRegularities.Select(BuildInputSelectMenu))
            {
                inputSelectMenu.AddChild(pathMenu);
            }
            visual.AddChild(inputSelectMenu);

            if (channelViewMenu == null)
            {
                channelViewMenu = BuildChannelViewMenu();
            }
            visual.AddChild(channelViewMenu);
            return visual;
        }

        private SoftKeyFunctionMenuNode BuildInputSelectMenu(AssignerRegularity regularity)
        {
            var parentPath = FormatDialog(regularity.LongLabel());
            // pathNumMap maps a display number to a regular, and visibleDisplays lists display
            // numbers; for example, [1, 2, 5] yields three menus, the third using pathNumMap[5].
            var pathNumMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var visibleDisplays = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

            var pathCount = visibleDisplays.Count;
            // Positions 1 to Count index visibleDisplays from zero; hidden paths get no entry.
            for (var number = 1; number <= pathCount; number++)
            {
                var pathDisplay = visibleDisplays[number-1];
                var regular = pathNumMap[pathDisplay];
                var pathLabel = GetPathLabelOrNumber(regularity, regular, pathDisplay);
                var pathMenu = FormatDialog(pathLabel);

                foreach (KeyValuePair<string, string> item in inputCommands)
                {
                    // The label is captured when the menu is built; later label changes rename the
                    // parent pathMenu through UpdateInputSelectDisplayName.
                    var argument = new SoftKeyFunctionMenuItem(item.Key, item.Value, regularity, regular,
                                                               0, AssignerFunctionLocation.FrontPanel, true,
                                                               pathLabel);
                    
                    pathMenu.AddChild(new SoftKeyFunctionMenuNode(argument));
                }

                parentPath.AddChild(pathMenu);
            }
            // The fragmented result is returned, not parentPath itself.
            return parentPath.FragmentNodeItems(lastUri);
        }

        /// <summary>
        /// Every item here uses FrontPanel regularity, regular 0, Timecode location, a false flag
        /// and an empty context, so none is tied to a path, and the cached channelViewMenu never
        /// changes after it is built.
        /// </summary>
        private static SoftKeyFunctionMenuNode BuildChannelViewMenu()
        {
            var outputMenu = FormatDialog("Channel View");
            var routingMenu = FormatDialog("Routing");
            foreach (var item in routingCommands)
            {
                routingMenu.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(item.Key, item.Value,
                                    AssignerRegularity.FrontPanel, 0, 0, AssignerFunctionLocation.Timecode, false, "")));
            }
            outputMenu.AddChild(routingMenu);

            //Instantiate the processing menu
            var recallMenu = FormatDialog("Processing");
            foreach (var item in processingCommands)
            {
                recallMenu.AddChild(new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(item.Key, item.Value,
                                    AssignerRegularity.FrontPanel, 0, 0, AssignerFunctionLocation.Timecode, false, "")));
            }
            outputMenu.AddChild(recallMenu);
            return outputMenu;
        }

        public SoftKeyFunctionMenuNode FreeNode()
        {
            SoftKeyFunctionMenuNode dialog;

            // Only the title of the root depends on IsLiveFamily; the groups are the same either
            // way.
            if (Options.Options.IsLiveFamily)
            {
                dialog = FormatDialog("Path Select");
            }
            else
            {
                dialog = FormatDialog("Path Functions");
            }

            
            foreach (AssignerRegularity pathRegularity in pathRegularities)
            {
                SoftKeyFunctionMenuNode groupMenu;
                // Regularities that have no built menu, or whose menu has no children (for
                // example, no visible paths), are left out.
                if (pathSelectMenus.TryGetValue(pathRegularity, out groupMenu) && groupMenu.ReadOnlyChildren.Count>0)
                {
                    dialog.AddChild(groupMenu);
                }
            }
            return dialog;
        }

        private void BuildAllPathSelectMenus()
        {
            foreach (AssignerRegularity regularity in pathRegularities)
            {
                BuildPathSelectMenu(regularity);
            }
        }

        private void BuildPathSelectMenu(AssignerRegularity regularity)
        {
            // Map changes for regularities outside pathRegularities are ignored.
            if (!pathRegularities.Contains(regularity)) return;
            var visual = FormatDialog(regularity.LongLabel());
            var pathNumMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var visibleDisplays = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

            var pathCount = visibleDisplays.Count;
            for (var number = 1; number <= pathCount; number++)
            {
                var pathDisplay = visibleDisplays[number - 1];
                var regular = pathNumMap[pathDisplay];
                var pathLabel = GetPathLabelOrNumber(regularity, regular, pathDisplay);
                // The label is both display name and context display. Later label changes rewrite
                // only ContextDisplay through UpdatePathSelectDisplayName, so DisplayName keeps
                // the text it had when the menu was last rebuilt.
                var argument = new SoftKeyFunctionMenuItem(pathLabel, "Follow.IsMasterSelectedPath", 
                    regularity, regular, 0, AssignerFunctionLocation.Timecode, true, pathLabel);

                visual.AddChild(new SoftKeyFunctionMenuNode(argument));
            }
            pathSelectMenus[regularity] = visual.FragmentNodeItems(lastUri);
        }

        /// <summary>
        /// Keyed by regularity and filled only by BuildPathSelectMenu; each value is the fragmented
        /// node returned by FragmentNodeItems.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, SoftKeyFunctionMenuNode> pathSelectMenus =
            new Dictionary<AssignerRegularity, SoftKeyFunctionMenuNode>();
        private SoftKeyFunctionMenuNode channelViewMenu;
        private SoftKeyFunctionMenuNode inputSelectMenu;
        private EventHandler menuChanged;
        private readonly PathLabelsMonitor pathLabelsMonitor;
        private static readonly Dictionary<string, string> routingCommands;
        private static readonly Dictionary<string, string> processingCommands;
        private static readonly Dictionary<string, string> inputCommands;
        private static readonly AssignerRegularity[] pathRegularities;
        /// <summary>
        /// Wraps the menuChanged field without a lock: CompareExchange stores the combined delegate
        /// only if the field still holds the value read, and otherwise the loop retries with the
        /// new value.
        /// </summary>
        public event EventHandler firstName
        {
            add
            {
                EventHandler menuChangedLocal = menuChanged;
                EventHandler menuChangedLocalOld;
                do
                {
                    menuChangedLocalOld = menuChangedLocal;
                    menuChangedLocal = System.Threading.Interlocked.CompareExchange(ref menuChanged,
                        (EventHandler)Delegate.Combine(menuChangedLocalOld, value), menuChangedLocalOld);
                } while (menuChangedLocal != menuChangedLocalOld);
            }

            remove
            {
                EventHandler menuChangedLocal = menuChanged;
                EventHandler menuChangedLocalOld;
                do
                {
                    menuChangedLocalOld = menuChangedLocal;
                    menuChangedLocal = System.Threading.Interlocked.CompareExchange(ref menuChanged,
                        (EventHandler)Delegate.Remove(menuChangedLocalOld, value), menuChangedLocalOld);
                } while (menuChangedLocal != menuChangedLocalOld);
            }
        }

        private void OnMenuChanged()
        {
            // A local copy is taken so that a handler removed between the null check and the call
            // cannot cause a null invocation.
            EventHandler menuChangedLocal = menuChanged;
            if (menuChangedLocal != null)
                menuChangedLocal(this, EventArgs.Empty);
        }

        /// <summary>
        /// Get an array of path regularities to query for input-to-path routing
        /// </summary>
        private static readonly AssignerRegularity[] inputSelectRegularities;
    }
}
