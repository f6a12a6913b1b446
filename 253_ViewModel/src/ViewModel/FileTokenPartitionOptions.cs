using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using MiscAssignerArgs = PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.MenuLists;
using Options;


namespace ViewModel
{
    /// <summary>
    /// The list of mapping-related pages you see when, from the home page, you press "Path".
    /// There are pages for the Home path, the DCA Paths, the Bus Paths. etc.
    /// </summary>
    internal sealed class FileTokenPartitionOptions : FileAttributePartitionOptions
    {
        /// <summary>
        /// Column position passed to FragmentNodeItems when splitting a path page's items; every
        /// path page built here uses the same value.
        /// </summary>
        public const int valuesPosition = 12;

        // Determine which pages are created depending on the presence of active paths
        private static readonly AssignerRegularity[] monitoredRegularities;
        /// <summary>
        /// Runs once per type, so the Options flags read here are fixed for the life of the
        /// process; a later change to them will not alter which pages appear.
        /// </summary>
        static FileTokenPartitionOptions()
        {
            List<AssignerRegularity> dcaPaths;
            // Without dry paths each family has only its plain regularity; with them, the dry
            // variant follows straight after its plain partner, so the two sit next to each other
            // in the menu.
            if (!Options.Options.HasDryPaths)
            {
                dcaPaths = new List<AssignerRegularity>
                {
                    AssignerRegularity.DcaPath,
                };
            }
            else
            {
                dcaPaths = new List<AssignerRegularity>
                {
                    AssignerRegularity.DcaPath,
                    AssignerRegularity.DryDcaPath
                };
            }
            List<AssignerRegularity> channelInputPaths;
            if (!Options.Options.HasDryPaths)
            {
                channelInputPaths = new List<AssignerRegularity>
                {
                    AssignerRegularity.ChannelInputPath,
                };
            }
            else
            {
                channelInputPaths = new List<AssignerRegularity>
                {
                    AssignerRegularity.ChannelInputPath,
                    AssignerRegularity.DryChannelInputPath
                };
            }
            List<AssignerRegularity> channelPaths;
            if (!Options.Options.HasDryPaths)
            {
                channelPaths = new List<AssignerRegularity>
                {
                    AssignerRegularity.PerChan,
                };
            }
            else
            {
                channelPaths = new List<AssignerRegularity>
                {
                    AssignerRegularity.PerChan,
                    AssignerRegularity.DryChannelPath
                };
            }
            List<AssignerRegularity> auxPaths;
            if (!Options.Options.HasDryPaths)
            {
                auxPaths = new List<AssignerRegularity> { AssignerRegularity.AuxPath };
            }
            else
            {
                auxPaths = new List<AssignerRegularity>
                {
                    AssignerRegularity.AuxPath,
                    AssignerRegularity.DryAuxPath
                };
            }
            // The order of this list is the order of the pages under "Path Functions": DCA,
            // channel input, channel and aux families first, then the optional kinds, and Home
            // always last.
            List<AssignerRegularity> regularities = dcaPaths.ToList();
            regularities.AddRange(channelInputPaths);
            regularities.AddRange(channelPaths);
            regularities.AddRange(auxPaths);
            if (Options.Options.HasMatrices)
            {
                regularities.Add(AssignerRegularity.PerMatrixChan);
            }
            if (Options.Options.HasTalkbackPaths)
            {
                regularities.Add(AssignerRegularity.PerTalkbackChan);
            }
            if (Options.Options.HasSoloBussesAndChans)
            {
                regularities.Add(AssignerRegularity.SoloPath);
            }
            if (Options.Options.HasTrackBusPaths)
            {
                regularities.Add(AssignerRegularity.DryTrackBusPath);
            }
            if (Options.Options.HasMixMinusPaths)
            {
                regularities.Add(AssignerRegularity.MixMinusBusPath);
            }
            regularities.Add(AssignerRegularity.HomePath);
            // Stored as an array so the same set is handed both to the label monitor and to the
            // page builders; a regularity left out here gets no page and no labels.
            monitoredRegularities = regularities.ToArray();
        }

        // Just a privately lockable object
        private readonly object syncRoot = new object();

        // Sets up the monitor of path labels, if this has not already been done. Required before indexing PathLabelsMonitor.Instance
        public void CheckWindow()
        {
            // Must run before CheckNetwork, because CreatePathPage reads labels through
            // PathLabelsMonitor for every regularity in monitoredRegularities.
            PathLabelsMonitor.MonitorRegularities(monitoredRegularities);
        }

        /// <summary>
        /// Make a path label form a path number.
        /// PathLabelsMonitor.MonitorRegularities() must have been called (from CheckWindow()).
        /// </summary>
        /// <param name="regularity">The path regularity.</param>
        /// <param name="regular">The regular path number.</param>
        /// <param name="display">The display path number.</param>
        /// <returns>A non-empty path label string, or the text form of the path number if no label</returns>
        private string GetPathLabel(AssignerRegularity regularity, int regular, int display)
        {
            // Falls back to the display number, not the regular number, so an unlabelled path
            // shows the same number the user sees elsewhere. For example, display 3 mapped to
            // regular 17 with no label gives "3".
            return PathLabelsMonitor.GetPathLabel(regularity, regular) ?? display.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds the pages shown when we press on the "Path" soft key.
        /// </summary>
        /// <returns></returns>
        public MenuListNode CheckNetwork()
        {
            // The root node is created outside the lock; only the page building that reads
            // PathLabelsMonitor runs inside it.
            MenuListNode root = DisposeAssembly("Path Functions");
            lock (syncRoot)
            {
                if (Options.Options.IsLiveFamily)
                {
                    // Live-family consoles get a different function set per path, and on those
                    // consoles a "Selected Path" page is added ahead of the rest.
                    AddPathPages(root, monitoredRegularities, AddLivePathFunctions);
                }
                else
                {
                    AddPathPages(root, monitoredRegularities, AddPathFunctions);
                }
                return root;
            }
        }

        /// <summary>
        /// Completes the pages (a.k.a. menus or menu nodes) based on the path parts we are viewing.
        /// </summary>
        /// <param name="root"></param>
        /// <param name="regularities"></param>
        /// <param name="builder"></param>
        private void AddPathPages(MenuListNode root, AssignerRegularity[] regularities, PathNodeBuilder builder)
        {
            bool anyPages = false;
            foreach (AssignerRegularity regularity in regularities)
            {
                MenuListNode menuListNode = CreatePathPage(regularity, builder);
                // Drops regularities whose builder declined (null) and pages that ended up with no
                // children, so empty pages never reach the menu.
                if (menuListNode != null && menuListNode.ReadOnlyChildren.Count > 0)
                {
                    root.AddChild(menuListNode);
                    anyPages = true;
                }
            }
            // Uses the non-short-circuit & on two bools; the result is the same as &&. The
            // "Selected Path" page goes in only when at least one path page was added.
            if (Options.Options.IsLiveFamily & anyPages)
            {
                MenuListNode selectedPathNode = CreateSelectedPathNode();
                // Inserted at index 0 so it comes before all path pages, even though it is built
                // after them.
                root.InsertChild(0, selectedPathNode);
            }
        }

        /// <summary>
        /// Completes the path selection pages (a.k.a. menus or menu nodes) based on the path parts we are viewing.
        /// E.g: DCA Paths -> a page for DCAs. Input channels -> a page for Num, Alt, Layer, Instance.
        /// </summary>
        /// <param name="regularity"></param>
        /// <param name="builder"></param>
        /// <returns></returns>
        private MenuListNode CreatePathPage(AssignerRegularity regularity, PathNodeBuilder builder)
        {
            // The lock is re-entrant, so taking it again while CheckNetwork already holds it on
            // the same thread does not deadlock.
            lock (syncRoot)  // Protect PathLabelsMonitor.Instance
            {
                // First a probe call with a null parent and regular 0: the builder only reports
                // whether this regularity has any function, and builds nothing, so unsupported
                // kinds skip the number-map lookups.
                if (!builder(null, regularity, 0, null))
                {
                    return null;
                }
                // This page name is e.g: "DCA Path"
                MenuListNode menuListNode = DisposeAssembly(regularity.LongLabel());

                // viewer is a map from display numbers to regular numbers.
                // regulars is the list of visible display numbers.
                Dictionary<int, int> viewer = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
                IReadOnlyList<int> regulars = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
                // The loop bound comes from the visible list, which it indexes; hidden paths get
                // no entry.
                int num = regulars.Count;
                for (int i = 1; i <= num; i++)
                {
                    int display = regulars[i - 1];
                    // Throws if a visible display number has no entry in the display-to-regular
                    // map.
                    int regular = viewer[display];
                    string pathLabel = GetPathLabel(regularity, regular, display);  // Gets e.g: "Chr"
                    // The return value is ignored here; a path with no functions adds no child
                    // node, because the builder only attaches its node when it returns true.
                    builder(menuListNode, regularity, regular, pathLabel);
                }
                // Add e.g: "Left|Right" headers, if necessary
                return menuListNode.FragmentNodeItems(regulars, valuesPosition);
            }
        }

        /// <summary>
        /// Contract: with a null parentNode, return only whether the regularity has functions. With
        /// a parent, build and attach a node named pathLabel when there is something to add, and
        /// return the same bool.
        /// </summary>
        private delegate bool PathNodeBuilder(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel);

        /// <summary>
        /// Functions available on every path.
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        /// <param name="pathLabel"></param>
        /// <returns></returns>
        private bool AddPathFunctions(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            bool result = false;
            MenuListNode menuListNode = null;
            if (parentNode != null)
            {
                // Null during the probe call, so every AddChild below is skipped while result is
                // still computed.
                menuListNode = DisposeAssembly(pathLabel);
            }
            if (PathRegularityConfig.HasMute(regularity))
            {
                result = true;
                if (menuListNode != null)
                {
                    // Add output Mute option to path page
                    MiscAssignerArgs.SoftKeyFunctionMenuItem function = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Mute", "FaderMute", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function));
                }
            }
            if (PathRegularityConfig.HasToneIdTbInject(regularity))
            {
                result = true;
                if (menuListNode != null)
                {
                    // Add TB, Ident, Tone functions to path page
                    MiscAssignerArgs.SoftKeyFunctionMenuItem function2 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Talkback", "Momentary.Talkback", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function2));
                    MiscAssignerArgs.SoftKeyFunctionMenuItem function3 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Local Talkback", "Momentary.LocalTalkback", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function3));
                    MiscAssignerArgs.SoftKeyFunctionMenuItem function4 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Ident", "Ident", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function4));
                    MiscAssignerArgs.SoftKeyFunctionMenuItem function5 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Tone", "Tone", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function5));
                }
            }

            if (PathRegularityConfig.HasInputTone(regularity))
            {
                result = true;
                if (menuListNode != null)
                {
                    // Add Input Tone option to path page
                    MiscAssignerArgs.SoftKeyFunctionMenuItem function6 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Input Tone", "InputTone", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function6));
                }
            }

            if (PathRegularityConfig.HasOneOrMoreInserts(regularity))
            {
                result = true;
                if (menuListNode != null)
                {
                    // Add Insert option to path page
                    MiscAssignerArgs.SoftKeyFunctionMenuItem function7 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Insert", "InsertInA", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function7));

                    if (PathRegularityConfig.HasTwoInserts(regularity))
                    {
                        MiscAssignerArgs.SoftKeyFunctionMenuItem function8 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("InsertB", "InsertInB", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                        menuListNode.AddChild(new FunctionMenuListNode(function8));
                    }
                }
            }

            if (PathRegularityConfig.HasCueInput(regularity))
            {
                result = true;
                if (menuListNode != null)
                {
                    // Add Cue option to path page
                    MiscAssignerArgs.SoftKeyFunctionMenuItem function9 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Cue", "Cue", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function9));
                }
            }

            // Called even when menuListNode is null, so the probe also counts backfeed support.
            // Backfeed alone is enough to make the page exist.
            result |= AddBackfeedControls(menuListNode, regularity, regular, pathLabel);
            // Attaches the path node only after all functions are added, and only if at least one
            // applied, so empty path nodes are never attached.
            if (parentNode != null & result)
            {
                parentNode.AddChild(menuListNode);
            }
            return result;
        }

        /// <summary>
        /// Put a backfeed node on the path page including backfeed node.
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        /// <param name="pathLabel"></param>
        /// <returns></returns>
        private bool AddBackfeedControls(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            bool result = false;
            MenuListNode menuListNode = null;
            if (parentNode != null)
            {
                // A sub-page named "Backfeed Controls" nested under the path's own node, not a
                // sibling of it.
                menuListNode = DisposeAssembly("Backfeed Controls");
            }
            if (PathRegularityConfig.HasBackfeedControl(regularity))
            {
                result = true;
                if (menuListNode != null)
                {
                    // Put a backfeed node on the path page
                    MiscAssignerArgs.SoftKeyFunctionMenuItem function = new MiscAssignerArgs.SoftKeyFunctionMenuItem("AutoCue", "AutoCue", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function));

                    MiscAssignerArgs.SoftKeyFunctionMenuItem function2 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("BF Cue", "Backfeed.Cue", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function2));

                    MiscAssignerArgs.SoftKeyFunctionMenuItem function3 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("BF Solo", "Backfeed.OutputSolo", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function3));

                    MiscAssignerArgs.SoftKeyFunctionMenuItem function4 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("BF TB", "Backfeed.Momentary.Talkback", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function4));

                    MiscAssignerArgs.SoftKeyFunctionMenuItem function5 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("BF Local TB", "Backfeed.Momentary.LocalTalkback", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function5));

                    MiscAssignerArgs.SoftKeyFunctionMenuItem function6 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("BF Tone", "Backfeed.Tone", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function6));

                    MiscAssignerArgs.SoftKeyFunctionMenuItem function7 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("BF Ident", "Backfeed.Ident", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function7));
                }
            }
            if (parentNode != null & result)
            {
                parentNode.AddChild(menuListNode);
            }
            return result;
        }

        /// <summary>
        /// Put a selected-path node on the path page who's functions depend on which path is currently selected
        /// </summary>
        /// <returns></returns>
        private MenuListNode CreateSelectedPathNode()
        {
            // Create a partial node for the selected path functions
            MenuListNode root = DisposeAssembly("Selected Path");

            // Add expected functions to the selected path
            MiscAssignerArgs.SoftKeyFunctionMenuItem function = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Input B Toggle", "SelectedPathSourceBInToggle", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.WholeSelectedChannel, true, null, null);
            root.AddChild(new FunctionMenuListNode(function));

            MiscAssignerArgs.SoftKeyFunctionMenuItem function2 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Path Global Recall Safe", "SelectedPathSnapshotProtect", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.WholeSelectedChannel, true, null, null);
            root.AddChild(new FunctionMenuListNode(function2));

            return root;
        }

        /// <summary>
        /// Add the "Input" node for every path that has Input Select.
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        /// <param name="pathLabel"></param>
        /// <returns></returns>
        private bool AddInputSelect(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            bool result = false;
            // Input A, Input B and the toggle are offered only when the path's A/B inputs cancel
            // each other.
            if (PathRegularityConfig.HasIntercancellingABInputs(regularity))
            {
                result = true;
                if (parentNode != null)
                {
                    // Grouped under an "Input Select" child of the path node rather than added
                    // directly to it.
                    MenuListNode menuListNode = DisposeAssembly("Input Select");

                    MiscAssignerArgs.SoftKeyFunctionMenuItem function = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Input A", "PressHold.SourceAIn", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function));

                    MiscAssignerArgs.SoftKeyFunctionMenuItem function2 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Input B", "PressHold.SourceBIn", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function2));

                    MiscAssignerArgs.SoftKeyFunctionMenuItem function3 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Input B Toggle", "PressHold.SourceBInToggle", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function3));

                    parentNode.AddChild(menuListNode);
                }
            }
            return result;
        }

        /// <summary>
        /// Live-family counterpart of AddPathFunctions, with the same probe contract: a null parent
        /// only reports whether any function applies.
        /// </summary>
        private bool AddLivePathFunctions(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            MenuListNode menuListNode = null;
            if (parentNode != null)
            {
                menuListNode = DisposeAssembly(pathLabel);
            }
            bool result = false;
            if (PathRegularityConfig.IsLayerablePath(regularity))
            {
                result = true;
                if (menuListNode != null)
                {
                    // Add "Select" node to all layerable paths
                    MiscAssignerArgs.SoftKeyFunctionMenuItem function = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Select Path", "Follow.IsMasterSelectedPath", regularity, regular, 0, AssignerFunctionLocation.WholeSelectedChannel, true, pathLabel, null, "Select");
                    menuListNode.AddChild(new FunctionMenuListNode(function));
                }
            }
            // Add "Input Select" node if the path has intercancelling A/B inputs
            result |= AddInputSelect(menuListNode, regularity, regular, pathLabel);
            if (PathRegularityConfig.HasMute(regularity))
            {
                result = true;
                if (menuListNode != null)
                {
                    // Add "Mute" node to every path that has mute per path, not just all layerable paths
                    MiscAssignerArgs.SoftKeyFunctionMenuItem function2 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Mute", "FaderMute", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function2));
                }
            }
            // Add "Insert" node to every path that has insert per path.
            if (PathRegularityConfig.HasOneOrMoreInserts(regularity))
            {
                result = true;
                if (menuListNode != null)
                {
                    // The label becomes "Insert A" only when a second insert exists, so a single
                    // insert is shown as plain "Insert". The function name stays "InsertInA"
                    // either way.
                    MiscAssignerArgs.SoftKeyFunctionMenuItem function3 = new MiscAssignerArgs.SoftKeyFunctionMenuItem(PathRegularityConfig.HasTwoInserts(regularity) ? "Insert A" : "Insert", "InsertInA", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function3));

                    if (PathRegularityConfig.HasTwoInserts(regularity))
                    {
                        MiscAssignerArgs.SoftKeyFunctionMenuItem function4 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Insert B", "InsertInB", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                        menuListNode.AddChild(new FunctionMenuListNode(function4));
                    }
                }
            }
            // Add "TB IN" node to every path that is inject talkback.
            if (PathRegularityConfig.HasTalkbackInject(regularity))
            {
                result = true;
                if (menuListNode != null)
                {
                    MiscAssignerArgs.SoftKeyFunctionMenuItem function5 = new MiscAssignerArgs.SoftKeyFunctionMenuItem("TB IN", "MomentaryTalkbackSwitch", regularity, regular, 0, AssignerFunctionLocation.CompleteArgs, true, pathLabel, null);
                    menuListNode.AddChild(new FunctionMenuListNode(function5));
                }
            }
            if (parentNode != null & result)
            {
                parentNode.AddChild(menuListNode);
            }
            return result;
        }
    }
}
