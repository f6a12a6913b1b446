/*
 * Builds a cached soft-key function menu tree for each supported path regularity, and keeps it
 * current as path number maps and path labels change. The constructor subscribes to map-change and
 * label-change events, and each event is handed to a batching helper that later passes the
 * collected items to a handler as an array. A map change rebuilds every regularity's menu from
 * scratch. A label change only patches display text in menus that are already built. Both handlers
 * then raise the change event, and NavigateStream builds a "Path Functions" root from the cached
 * menus.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.SoftKeys;

using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;

using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;


namespace ViewModel
{
    internal sealed class ActionStreamServerLayout : TeltanexSerializerServerLayout
    {
        /// <summary>
        /// Passed to every FragmentNodeItems call: once on each route-in submenu, and once on each
        /// regularity's finished top node before it is cached.
        /// </summary>
        public const int lastUri = 12;
        /// <summary>
        /// Handed unchanged to both batching helpers, so map changes and label changes are batched
        /// with the same setting.
        /// </summary>
        private const int BatchInterval = 500;


        /// <summary>
        /// Shared by both batching helpers and by both batch handlers, so all their tracing goes to
        /// one source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource
            = new SeverityTraceSource("PathEventDestinationMenuBuilder", true);


        private readonly PathLabelsMonitor pathLabelsMonitor;

        /// <summary>
        /// Filled only by RebuildMenu, which replaces a regularity's entry as a whole.
        /// UpdatePathLabel edits the stored nodes in place. A regularity that has never been
        /// rebuilt has no entry.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, SoftKeyFunctionMenuNode> menusByRegularity
            = new Dictionary<AssignerRegularity, SoftKeyFunctionMenuNode>();

        /// <summary>
        /// Computed once, at type initialization, from the option flags, so later option changes
        /// are not seen. When HasDryPaths is set, each wet route-in type is directly followed by
        /// its dry variant. This order sets both the rebuild order and the order of submenus under
        /// "Path Functions".
        /// </summary>
        private static readonly AssignerRegularity[] supportedRegularities
            = Enumerable.Empty<AssignerRegularity>()
                        .Concat(new[] { AssignerRegularity.RouteInChannel })
                        .Concat(Options.Options.HasDryPaths ? new[] { AssignerRegularity.RouteInChannelDry } : Enumerable.Empty<AssignerRegularity>())
                        .Concat(new[] { AssignerRegularity.RouteInStem })
                        .Concat(Options.Options.HasDryPaths ? new[] { AssignerRegularity.RouteInStemDry } : Enumerable.Empty<AssignerRegularity>())
                        .Concat(new[] { AssignerRegularity.RouteInAux })
                        .Concat(Options.Options.HasDryPaths ? new[] { AssignerRegularity.RouteInAuxDry } : Enumerable.Empty<AssignerRegularity>())
                        .Concat(new[] { AssignerRegularity.RouteInHub })
                        .Concat(Options.Options.HasDryPaths ? new[] { AssignerRegularity.RouteInHubDry } : Enumerable.Empty<AssignerRegularity>())
                        .Concat(Options.Options.HasMatrices ? new[] { AssignerRegularity.BayMatrix } : Enumerable.Empty<AssignerRegularity>())
                        .Concat(Options.Options.HasTalkbackPaths ? new[] { AssignerRegularity.TalkbackPath } : Enumerable.Empty<AssignerRegularity>())
                        .Concat(Options.Options.HasSoloBussesAndChans ? new[] { AssignerRegularity.SoloBusChannel } : Enumerable.Empty<AssignerRegularity>())
                        .Concat(Options.Options.HasTrackBusPaths ? new[] { AssignerRegularity.TrackBusPath } : Enumerable.Empty<AssignerRegularity>())
                        .Concat(Options.Options.HasMixMinusPaths ? new[] { AssignerRegularity.MixMinusPath } : Enumerable.Empty<AssignerRegularity>())
                        .ToArray();


        /// <summary>
        /// The constructor only subscribes to events and builds no menus. Until ClearMenu runs or a
        /// map change arrives, NavigateStream returns an empty root and label updates find nothing
        /// to patch.
        /// </summary>
        public ActionStreamServerLayout(PathLabelsMonitor pathLabelsMonitor)
        {
            this.pathLabelsMonitor = pathLabelsMonitor;
            SubscribeToPathLabelChanges();
            SubscribeToPathNumberMapChanges();
        }


        /// <summary>
        /// Rebuilds every supported menu from the current maps and labels. Unlike the map-change
        /// handler, it does not raise the change event afterwards.
        /// </summary>
        public void ClearMenu()
        {
            RebuildAllMenus();
        }


        private void SubscribeToPathNumberMapChanges()
        {
            string label = GetType().Name + ".PathNumberMapChange";
            // The label is built from the runtime type name, so trace output from this batcher can
            // be told apart from the label-change batcher.
            var batcher = new CommandTypeServerLayout<AssignerRegularity>(label, traceSource, OnPathNumberMapChanged, BatchInterval);

            // Only the changed regularity is forwarded. The batch handler rebuilds everything
            // anyway, so the list serves only for tracing.
            PathNumMapViewModel.Instance.MapChanged += (sender, e) => batcher.ExitActivator(e.Regularity);
        }


        /// <summary>
        /// All menus are rebuilt, not just the changed regularities. The reason is that each path's
        /// "Routing" submenu lists paths from other regularities' maps (hub, stem, aux, mix-minus,
        /// track bus), so one map change can alter many menus.
        /// </summary>
        private void OnPathNumberMapChanged(AssignerRegularity[] regularities)
        {
            // This is used only in the trace message. For example, a batch of [RouteInAux,
            // RouteInAux, RouteInStem] logs 3 changes across the two distinct regularities.
            var distinctRegularities = regularities.Distinct().ToArray();

            // The guard skips building the formatted regularity list when Information tracing is
            // off.
            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path number map changes across regularities: {1}.",
                                       regularities.Length,
                                       distinctRegularities.SearchPartition(false, true));
            }

            RebuildAllMenus();
            RaiseMenuChanged();
        }


        private void SubscribeToPathLabelChanges()
        {
            var label = GetType().Name + ".PathLabelChange";
            var batcher = new CommandTypeServerLayout<PathSpecifierEventArgs>(label, traceSource, OnPathLabelsChanged, BatchInterval);
            pathLabelsMonitor.PathLabelChanged += (sender, e) => batcher.ExitActivator(e);
        }


        private void OnPathLabelsChanged(PathSpecifierEventArgs[] changes)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path label changes.", changes.Length);

            // Changes are applied in arrival order. Duplicates for the same path just re-read the
            // same current label, so repeats give the same result.
            foreach (var change in changes)
            {
                UpdatePathLabel(change.Regularity, change.Regular);
            }

            RaiseMenuChanged();
        }


        /// <summary>
        /// Reads the label afresh from the monitor, rather than from the event, so the current
        /// value is always used. Unlike GetPathDisplayName, no display-number fallback is applied
        /// here: the label is passed on exactly as the monitor returns it.
        /// </summary>
        private void UpdatePathLabel(AssignerRegularity regularity, int regular)
        {
            string label = pathLabelsMonitor.GetPathLabel(regularity, regular);

            SoftKeyFunctionMenuNode node;
            // Regularities without a built menu are skipped silently, including unsupported ones
            // and any label change that comes before the first rebuild.
            if (this.menusByRegularity.TryGetValue(regularity, out node))
            {
                node.UpdatePathSelectContextDisplay(regular, label);
            }
        }


        private string GetPathDisplayName(AssignerRegularity regularity, int regular, int displayNumber)
        {
            // Falls back to the display number when no label exists. For example, regular 7 shown
            // at display number 3 with no label yields "3". Formatting with the invariant culture
            // keeps the digits independent of the locale.
            return pathLabelsMonitor.GetPathLabel(regularity, regular) ?? displayNumber.ToString(CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// Builds a new root on every call and attaches the cached regularity nodes themselves. A
        /// regularity is left out if it has no entry or its node has no children.
        /// </summary>
        public SoftKeyFunctionMenuNode NavigateStream()
        {
            var node = FormatDialog("Path Functions");

            foreach (var regularity in supportedRegularities)
            {
                SoftKeyFunctionMenuNode node2;
                if (this.menusByRegularity.TryGetValue(regularity, out node2) && node2.ReadOnlyChildren.Count > 0)
                {
                    node.AddChild(node2);
                }
            }

            return node;
        }


        private void RebuildAllMenus()
        {
            foreach (var regularity in supportedRegularities)
            {
                RebuildMenu(regularity);
            }
        }


        private void RebuildMenu(AssignerRegularity regularity)
        {
            // RebuildAllMenus only passes supported values, so this guard matters only for other
            // callers. An unsupported regularity never gets a cache entry.
            if (!supportedRegularities.Contains(regularity))
            {
                return;
            }

            var node = FormatDialog(regularity.LongLabel());
            // Maps display number to regular. Its indexer throws KeyNotFoundException if a visible
            // display number has no mapping.
            var dictionary = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
            int count = visibleDisplayNumbers.Count;

            // Positions run from 1 to the visible list's count, and each one is read from the
            // visible list at i - 1; hidden paths get no entry.
            for (int i = 1; i <= count; i++)
            {
                int displayNumber = visibleDisplayNumbers[i - 1];
                int regular = dictionary[displayNumber];
                string text = GetPathDisplayName(regularity, regular, displayNumber);

                var node2 = FormatDialog(text);
                // Every visible path gets a Mute item, whatever its regularity. The final text
                // prefixes the path name, for example "Vox: Mute".
                var item = new SoftKeyFunctionMenuItem("Mute", "FaderMute", regularity, regular, 0, AssignerFunctionLocation.Msp, true, text + ": Mute");
                node2.AddChild(new SoftKeyFunctionMenuNode(item));
                
                // Each RegistryManagerServerLayout predicate below decides, by regularity alone,
                // whether a group of items or a route-in submenu is offered.
                if (RegistryManagerServerLayout.OpenStore(regularity))
                {
                    var child = new SoftKeyFunctionMenuItem("Tone", "Tone", regularity, regular, 0, AssignerFunctionLocation.Msp, true, text + ": Tone");
                    node2.AddChild(new SoftKeyFunctionMenuNode(child));

                    var child2 = new SoftKeyFunctionMenuItem("Ident", "Ident", regularity, regular, 0, AssignerFunctionLocation.Msp, true, text + ": Ident");
                    node2.AddChild(new SoftKeyFunctionMenuNode(child2));

                    var child3 = new SoftKeyFunctionMenuItem("Talkback", "Talkback", regularity, regular, 0, AssignerFunctionLocation.Msp, true, text + ": Talkback");
                    node2.AddChild(new SoftKeyFunctionMenuNode(child3));
                }

                if (RegistryManagerServerLayout.TogglePath(regularity))
                {
                    var child4 = new SoftKeyFunctionMenuItem("Input A/B", "SourceInToggle", regularity, regular, 0, AssignerFunctionLocation.Msp, true, text + ": Input A/B");
                    node2.AddChild(new SoftKeyFunctionMenuNode(child4));
                }

                if (RegistryManagerServerLayout.DetachDevice(regularity))
                {
                    var child5 = new SoftKeyFunctionMenuItem("Insert", "InsertInA", regularity, regular, 0, AssignerFunctionLocation.Msp, true, text + ": Insert");
                    node2.AddChild(new SoftKeyFunctionMenuNode(child5));

                    // InsertB is checked only inside the Insert branch, so it can never appear
                    // without Insert.
                    if (RegistryManagerServerLayout.ExtractFunction(regularity))
                    {
                        var child6 = new SoftKeyFunctionMenuItem("InsertB", "InsertInB", regularity, regular, 0, AssignerFunctionLocation.Msp, true, text + ": InsertB");
                        node2.AddChild(new SoftKeyFunctionMenuNode(child6));
                    }
                }

                // Always created, but attached to the path node only if at least one route-in
                // submenu ends up in it.
                var node3 = FormatDialog("Routing");

                if (RegistryManagerServerLayout.InsertPlugin(regularity))
                {
                    var node4 = FormatDialog("Master Route In");
                    var dictionary2 = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.RouteInHub);
                    var visibleDisplayNumbers2 = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.RouteInHub);

                    // Lists every visible hub path as a routing target for the current path.
                    foreach (int displayNumber2 in visibleDisplayNumbers2)
                    {
                        int regular2 = dictionary2[displayNumber2];
                        
                        // Skips only the path itself. When the menu being built is RouteInHub, hub
                        // regular 4 gets no "route into hub 4" item. For any other regularity,
                        // every visible hub path is listed.
                        if (AssignerRegularity.RouteInHub != regularity || regular2 != regular)
                        {
                            string text2 = GetPathDisplayName(AssignerRegularity.RouteInHub, regular2, displayNumber2);
                            
                            // The source path (regularity, regular) comes first and the target
                            // regular follows it. The status text pairs both names, for example
                            // "Ch 1: Hub 2".
                            var child7 = new SoftKeyFunctionMenuItem(text2, "PerMasterRouteIn", regularity, regular, regular2, AssignerFunctionLocation.Msp, true, text + ": " + text2);
                            node4.AddChild(new SoftKeyFunctionMenuNode(child7));
                        }
                    }

                    // A submenu with no items is dropped, so a regularity whose only target is
                    // itself adds nothing to "Routing".
                    if (node4.HasSubMenu)
                    {
                        node3.AddChild(node4.FragmentNodeItems(lastUri));
                    }
                }


                // Same pattern as the hub block, using the stem map and skipping the path itself
                // when building RouteInStem.
                if (RegistryManagerServerLayout.EditDisk(regularity))
                {
                    var node5 = FormatDialog("Stem Route In");
                    var dictionary3 = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.RouteInStem);
                    var visibleDisplayNumbers3 = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.RouteInStem);

                    foreach (int displayNumber3 in visibleDisplayNumbers3)
                    {
                        int regular3 = dictionary3[displayNumber3];

                        if (AssignerRegularity.RouteInStem != regularity || regular3 != regular)
                        {
                            string text3 = GetPathDisplayName(AssignerRegularity.RouteInStem, regular3, displayNumber3);
                            
                            var child8 = new SoftKeyFunctionMenuItem(text3, "PerStemRouteIn", regularity, regular, regular3, AssignerFunctionLocation.Msp, true, text + ": " + text3);
                            node5.AddChild(new SoftKeyFunctionMenuNode(child8));
                        }
                    }

                    if (node5.HasSubMenu)
                    {
                        node3.AddChild(node5.FragmentNodeItems(lastUri));
                    }
                }


                // Same pattern using the aux map, with the self-skip applying to RouteInAux.
                if (RegistryManagerServerLayout.OpenAspect(regularity))
                {
                    var node6 = FormatDialog("Aux Route In");
                    var dictionary4 = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.RouteInAux);
                    var visibleDisplayNumbers4 = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.RouteInAux);

                    foreach (int displayNumber4 in visibleDisplayNumbers4)
                    {
                        int regular4 = dictionary4[displayNumber4];

                        if (AssignerRegularity.RouteInAux != regularity || regular4 != regular)
                        {
                            string text4 = GetPathDisplayName(AssignerRegularity.RouteInAux, regular4, displayNumber4);
                            
                            var child9 = new SoftKeyFunctionMenuItem(text4, "PerAuxRouteIn", regularity, regular, regular4, AssignerFunctionLocation.Msp, true, text + ": " + text4);
                            node6.AddChild(new SoftKeyFunctionMenuNode(child9));
                        }
                    }

                    if (node6.HasSubMenu)
                    {
                        node3.AddChild(node6.FragmentNodeItems(lastUri));
                    }
                }

                // Same pattern using the mix-minus map, with the self-skip applying to
                // MixMinusPath.
                if (RegistryManagerServerLayout.QuotePane(regularity))
                {
                    var node7 = FormatDialog("Mix Minus Route In");
                    var dictionary5 = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.MixMinusPath);
                    var visibleDisplayNumbers5 = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.MixMinusPath);

                    foreach (int displayNumber5 in visibleDisplayNumbers5)
                    {
                        int regular5 = dictionary5[displayNumber5];

                        if (AssignerRegularity.MixMinusPath != regularity || regular5 != regular)
                        {
                            string text5 = GetPathDisplayName(AssignerRegularity.MixMinusPath, regular5, displayNumber5);
                            
                            var child10 = new SoftKeyFunctionMenuItem(text5, "PerMixMinusRouteIn", regularity, regular, regular5, AssignerFunctionLocation.Msp, true, text + ": " + text5);
                            node7.AddChild(new SoftKeyFunctionMenuNode(child10));
                        }
                    }

                    if (node7.HasSubMenu)
                    {
                        node3.AddChild(node7.FragmentNodeItems(lastUri));
                    }
                }

                // Same pattern using the track bus map, with the self-skip applying to
                // TrackBusPath.
                if (RegistryManagerServerLayout.RegisterComponent(regularity))
                {
                    var node8 = FormatDialog("Track Route In");
                    var dictionary6 = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.TrackBusPath);
                    var visibleDisplayNumbers6 = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.TrackBusPath);

                    foreach (int displayNumber6 in visibleDisplayNumbers6)
                    {
                        int regular6 = dictionary6[displayNumber6];

                        if (AssignerRegularity.TrackBusPath != regularity || regular6 != regular)
                        {
                            string text6 = GetPathDisplayName(AssignerRegularity.TrackBusPath, regular6, displayNumber6);
                            
                            var child11 = new SoftKeyFunctionMenuItem(text6, "PerTrackBusRouteIn", regularity, regular, regular6, AssignerFunctionLocation.Msp, true, text + ": " + text6);
                            node8.AddChild(new SoftKeyFunctionMenuNode(child11));
                        }
                    }

                    if (node8.HasSubMenu)
                    {
                        node3.AddChild(node8.FragmentNodeItems(lastUri));
                    }
                }

                if (node3.HasSubMenu)
                {
                    node2.AddChild(node3);
                }

                // Each visible path is added even when Mute is its only item, so a regularity with
                // visible paths always has children.
                node.AddChild(node2);
            }

            // The fragmented result is stored in place of the raw node. Roots returned by earlier
            // NavigateStream calls still hold the previous tree.
            this.menusByRegularity[regularity] = node.FragmentNodeItems(lastUri);
        }


        /// <summary>
        /// Raised after each batched map or label handler finishes. It is not raised by the
        /// constructor or by ClearMenu.
        /// </summary>
        public event EventHandler firstName;


        private void RaiseMenuChanged()
        {
            // Copying the delegate to a local first means a handler removed after the null check
            // cannot cause a null invocation.
            var handler = firstName;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
