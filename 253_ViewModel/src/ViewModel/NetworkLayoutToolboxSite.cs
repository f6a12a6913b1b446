/*
 * Builds a "Path Functions" menu that holds one submenu per path type, and under each type one
 * submenu per visible path, each with the soft-key functions that path supports. The static
 * constructor fixes the list and order of path types from option flags, and FindContext passes
 * that list to PathLabelsMonitor. ListControl picks the live or standard builder delegate, and
 * AddPathMenus hands that builder to CreatePathTypeMenu once per type. A builder is first called
 * with a null parent as a probe that only reports whether the type has any function; it is then
 * called once per visible path to add real items. In the live family, a "Selected Path" menu is
 * put first when at least one type was added.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UIConfig;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.ViewModel.MenuLists;


// ReSharper disable ForCanBeConvertedToForeach
namespace ViewModel 
{
    internal sealed class NetworkLayoutToolboxSite : DeviceTableToolboxSite
    {
        /// <summary>
        /// Passed to FragmentNodeItems, together with the visible display numbers, when each
        /// path-type menu is returned.
        /// </summary>
        public const int nodeLength = 12;

        /// <summary>
        /// Runs once, before the type is first used, so the option flags read here are fixed for
        /// the life of the process. Each of the channel, direct-out, performer and producer types
        /// is followed by its dry variant when HasDryPaths is set. Next come the optional matrix,
        /// talkback, solo, track bus and mix-minus types, and reverb is always last. For example,
        /// with HasDryPaths and no other flag set, the result is 9 entries: the four base types,
        /// each followed by its dry variant, then Reverb. Without HasDryPaths it is 5 entries.
        /// </summary>
        static NetworkLayoutToolboxSite()
        {
            List<AssignerRegularity> channelItems;

            if (!Options.Options.HasDryPaths)
            {
                channelItems = new List<AssignerRegularity>
                {
                    AssignerRegularity.Regularity_ChannelInput,
                };
            }
            else
            {
                channelItems = new List<AssignerRegularity>
                {
                    AssignerRegularity.Regularity_ChannelInput,
                    AssignerRegularity.Regularity_DryChannelInput,
                };
            }

            List<AssignerRegularity> directOutItems;

            if (!Options.Options.HasDryPaths)
            {
                directOutItems = new List<AssignerRegularity>
                {
                    AssignerRegularity.Regularity_DirectOut,
                };
            }
            else
            {
                directOutItems = new List<AssignerRegularity>
                {
                    AssignerRegularity.Regularity_DirectOut,
                    AssignerRegularity.Regularity_DryDirectOut,
                };
            }

            List<AssignerRegularity> performerItems;

            if (!Options.Options.HasDryPaths)
            {
                performerItems = new List<AssignerRegularity>
                {
                    AssignerRegularity.Regularity_Performer,
                };
            }
            else
            {
                performerItems = new List<AssignerRegularity>
                {
                    AssignerRegularity.Regularity_Performer,
                    AssignerRegularity.Regularity_DryPerformer,
                };
            }

            List<AssignerRegularity> producerItems;

            if (!Options.Options.HasDryPaths)
            {
                producerItems = new List<AssignerRegularity>
                {
                    AssignerRegularity.Regularity_Producer,
                };
            }
            else
            {
                producerItems = new List<AssignerRegularity>
                {
                    AssignerRegularity.Regularity_Producer,
                    AssignerRegularity.Regularity_DryProducer,
                };
            }


            // ToList creates a new list, so the AddRange calls that follow grow this list and
            // leave channelItems unchanged.
            List<AssignerRegularity> regularities = Enumerable.ToList(channelItems);
            regularities.AddRange(directOutItems);
            regularities.AddRange(performerItems);
            regularities.AddRange(producerItems);

            if (Options.Options.HasMatrices)
            {
                regularities.Add(AssignerRegularity.Regularity_Matrix);
            }
            if (Options.Options.HasTalkbackPaths)
            {
                regularities.Add(AssignerRegularity.Regularity_TalkbackInput);
            }
            if (Options.Options.HasSoloBussesAndChans)
            {
                regularities.Add(AssignerRegularity.Regularity_SoloBusAndChan);
            }
            if (Options.Options.HasTrackBusPaths)
            {
                regularities.Add(AssignerRegularity.Regularity_TrackBus);
            }
            if (Options.Options.HasMixMinusPaths)
            {
                regularities.Add(AssignerRegularity.Regularity_MixMinus);
            }
            regularities.Add(AssignerRegularity.Regularity_Reverb);

            monitoredRegularities = regularities.ToArray();
        }

        /// <summary>
        /// This order sets both the order given to PathLabelsMonitor and the order of path-type
        /// submenus in ListControl's menu.
        /// </summary>
        private static readonly AssignerRegularity[] monitoredRegularities;
        /// <summary>
        /// Taken by ListControl and again by CreatePathTypeMenu on the same thread. The C# lock is
        /// re-entrant, so this nesting does not deadlock.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Creates a new instance of the <see cref="NetworkLayoutToolboxSite"/> viewmodel.
        /// </summary>
        public NetworkLayoutToolboxSite()
        {
        }

        /// <summary>
        /// Registers the fixed path-type list with the labels monitor. The labels it later returns
        /// are used by GetPathLabel.
        /// </summary>
        public void FindContext()

        {
            // Get monitor and tell it which path types to listen to
            // and in which order to provide them
            PathLabelsMonitor.MonitorRegularities(monitoredRegularities);
        }

        /// <summary>
        /// Uses the monitor's label when it returns one, and otherwise the display number formatted
        /// in the invariant culture. For example, with no label and display number 7, the result is
        /// "7" on any system locale.
        /// </summary>
        private string GetPathLabel(AssignerRegularity regularity, int regularPath, int displayNumber)
        {
            return PathLabelsMonitor.GetPathLabel(regularity, regularPath)
                ?? displayNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unlike the cached quick-controls menu, this builds a new tree on every call. The two
        /// families differ only in the builder delegate they pass.
        /// </summary>
        public MenuListNode ListControl()
        {
            MenuListNode menu = ToggleDomain("Path Functions");

            lock (syncRoot)
            {
                if (Options.Options.IsLiveFamily)
                    // For Live, allow input A and B to be controled together
                    AddPathMenus(menu, monitoredRegularities, AddLivePathFunctions);
                else
                    AddPathMenus(menu, monitoredRegularities, AddPathFunctions);

                return menu;
            }
        }

        /// <summary>
        /// Contract for builders: when parentNode is null they add nothing and only report whether
        /// the path type has any function. Otherwise they add a submenu named pathLabel under
        /// parentNode if there is at least one function, and return the same flag.
        /// </summary>
        private delegate bool PathFunctionBuilder(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel);

        /// <summary>
        /// Attaches a type's menu only when it is non-null and has children. A null comes from a
        /// failed probe; an empty menu comes when no path of that type is visible.
        /// </summary>
        private void AddPathMenus(MenuListNode parentNode, AssignerRegularity[] regularities, PathFunctionBuilder builder)
        {
            bool anyAdded = false;

            foreach (AssignerRegularity func in regularities)
            {
                MenuListNode r = CreatePathTypeMenu(func, builder);
                if (r != null && r.ReadOnlyChildren.Count > 0)
                {
                    parentNode.AddChild(r);
                    anyAdded = true;
                }
            }

            // The "Selected Path" menu is inserted at index 0, ahead of every path type, and only
            // when at least one type menu was attached.
            if (Options.Options.IsLiveFamily && anyAdded)
            {
                MenuListNode r = CreateSelectedPathMenu();
                parentNode.InsertChild(0, r);
            }
        }

        /// <summary>
        /// Returns null without building anything when the probe call, made with a null parent,
        /// zero and a null label, reports no functions. Otherwise it walks the visible display
        /// numbers in list order, maps each to its regular path number, and calls the builder with
        /// that number and label. For example, with visible numbers [3, 5] and a map {3→10, 5→12},
        /// the builder runs for regular path 10 labelled "3" and for regular path 12 labelled "5",
        /// assuming the monitor has no label for either.
        /// </summary>
        private MenuListNode CreatePathTypeMenu(AssignerRegularity regularity, PathFunctionBuilder builder)
        {
            lock (syncRoot)
            {
                if (!builder(null, regularity, 0, null))
                {
                    return null;
                }

                var result = ToggleDomain(
                    regularity.LongLabel()
                    );
                Dictionary<int, int> displayNumbers = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
                var   visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
                // The loop runs over the visible list's count and reads it by index; each visible
                // number must be a key of the map, or indexing throws.
                var count = visibleDisplayNumbers.Count;
                for (int i = 1; i <= count; ++i)
                {
                    int displayNumber = visibleDisplayNumbers[i - 1];
                    int regularPath = displayNumbers[displayNumber];
                    var label = GetPathLabel(regularity, regularPath, displayNumber);
                    builder(result, regularity, regularPath, label);
                }

                // AddPathMenus tests the node returned by this call, not result itself, for
                // children.
                return result.FragmentNodeItems(visibleDisplayNumbers, NetworkLayoutToolboxSite.nodeLength);
            }
        }

        /// <summary>
        /// Standard builder. The order of items is Mute, then the talkback group (Talkback, Local
        /// Talkback, Ident, Tone), then Input Tone, Insert and optionally InsertB, then Cue, and
        /// finally a "Backfeed Controls" submenu. Each capability check sets the result even in
        /// probe mode, so the same code answers both the probe and the build.
        /// </summary>
        private bool AddPathFunctions(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            bool result = false;

            MenuListNode subitem = null;
            // With a null parent this is a probe, so no nodes are created, and every later subitem
            // null check skips adding items.
            if (parentNode != null)
            {
                subitem = ToggleDomain(pathLabel);
            }

            if (PathRegularityConfig.HasMute(regularity))
            {
                result = true;

                if (subitem != null)
                {
                    var h0 =
                        new SoftKeyFunctionMenuItem(
                            "Mute",
                            "FaderMute",
                            regularity,
                            regular, 0, AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    subitem.AddChild(new FunctionMenuListNode(h0));
                }
            }

            if (PathRegularityConfig.HasToneIdTbInject(regularity))
            {
                result = true;

                if (subitem != null)
                {
                    var h0 =
                        new SoftKeyFunctionMenuItem
                            ("Talkback",
                            "Momentary.Talkback",
                            regularity,
                            regular, 0, AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    subitem.AddChild(new FunctionMenuListNode(h0));

                    var h1 =
                        new SoftKeyFunctionMenuItem
                            ("Local Talkback",
                            "Momentary.LocalTalkback",
                            regularity,
                            regular, 0, AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    subitem.AddChild(new FunctionMenuListNode(h1));

                    var h2 =
                        new SoftKeyFunctionMenuItem
                            ("Ident",
                            "Ident",
                            regularity,
                            regular, 0, AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    subitem.AddChild(new FunctionMenuListNode(h2));

                    var h3 =
                        new SoftKeyFunctionMenuItem
                            (
                            "Tone",
                            "Tone",
                            regularity,
                            regular, 0, AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    subitem.AddChild(new FunctionMenuListNode(h3));
                }
            }

            if (PathRegularityConfig.HasInputTone(regularity))
            {
                result = true;

                if (subitem != null)
                {
                    var h3 =
                        new SoftKeyFunctionMenuItem
                            (
                            "Input Tone",
                            "InputTone",
                            regularity,
                            regular, 0, AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    subitem.AddChild(new FunctionMenuListNode(h3));
                }
            }

            if (PathRegularityConfig.HasOneOrMoreInserts(regularity))
            {
                result = true;

                if (subitem != null)
                {
                    var h0 =
                        new SoftKeyFunctionMenuItem(
                            "Insert",
                            "InsertInA",
                            regularity,
                            regular, 0,
                            AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    subitem.AddChild(new FunctionMenuListNode(h0));

                    // The second insert is checked only inside the one-or-more branch, so a type
                    // that reports two inserts but not one or more gets no insert items.
                    if (PathRegularityConfig.HasTwoInserts(regularity))
                    {
                        var h1 =
                            new SoftKeyFunctionMenuItem(
                                "InsertB",
                                "InsertInB",
                                regularity,
                                regular, 0,
                                AssignerFunctionLocation.SCREEN_VISIBLE, true,
                                pathLabel, null, null);
                        subitem.AddChild(new FunctionMenuListNode(h1));
                    }
                }
            }

            if (PathRegularityConfig.HasCueInput(regularity))
            {
                result = true;

                if (subitem != null)
                {
                    var h0 =
                        new SoftKeyFunctionMenuItem
                            (
                            "Cue", 
                            "Cue", 
                            regularity, 
                            regular, 0, 
                            AssignerFunctionLocation.SCREEN_VISIBLE, true, 
                            pathLabel, null, null);
                    subitem.AddChild(new FunctionMenuListNode(h0));
                }
            }

            
            // Passing subitem through keeps probe mode intact, because a null subitem makes the
            // backfeed call build nothing. A true result from backfeed alone is enough to make the
            // path submenu appear.
            result |= AddBackfeedFunctions(subitem, regularity, regular, pathLabel);


            // Each true branch also adds a child when subitem is non-null, so an attached path
            // submenu always has at least one item.
            if (parentNode != null && result)
            {
                parentNode.AddChild(subitem);
            }


            return result;
        }

        /// <summary>
        /// Adds a "Backfeed Controls" submenu with seven items under the path's submenu when the
        /// type has backfeed control. With a null parent it only reports that flag.
        /// </summary>
        private bool AddBackfeedFunctions(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            bool result = false;

            MenuListNode cueSubitem = null;
            if (parentNode != null)
            {
                cueSubitem = ToggleDomain("Backfeed Controls");
            }

            if (PathRegularityConfig.HasBackfeedControl(regularity))
            {
                result = true;

                if (cueSubitem != null)
                {
                    var h0 =
                        new SoftKeyFunctionMenuItem(
                            "AutoCue", "AutoCue", regularity,
                            regular, 0, AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    cueSubitem.AddChild(new FunctionMenuListNode(h0));

                    var h1 =
                        new SoftKeyFunctionMenuItem(
                            "BF Cue", "Backfeed.Cue", regularity,
                            regular, 0, AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    cueSubitem.AddChild(new FunctionMenuListNode(h1));

                    var h2 =
                        new SoftKeyFunctionMenuItem(
                            "BF Solo", "Backfeed.OutputSolo", regularity,
                            regular, 0, AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    cueSubitem.AddChild(new FunctionMenuListNode(h2));

                    var h3 =
                        new SoftKeyFunctionMenuItem(
                            "BF TB", "Backfeed.Momentary.Talkback",
                            regularity,
                            regular, 0, AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    cueSubitem.AddChild(new FunctionMenuListNode(h3));

                    var h4 =
                        new SoftKeyFunctionMenuItem(
                            "BF Local TB", "Backfeed.Momentary.LocalTalkback",
                            regularity,
                            regular, 0, AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    cueSubitem.AddChild(new FunctionMenuListNode(h4));

                    var h5 =
                        new SoftKeyFunctionMenuItem(
                            "BF Tone", "Backfeed.Tone", regularity,
                            regular, 0, AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    cueSubitem.AddChild(new FunctionMenuListNode(h5));

                    var h6 =
                        new SoftKeyFunctionMenuItem(
                            "BF Ident", "Backfeed.Ident", regularity,
                            regular, 0, AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    cueSubitem.AddChild(new FunctionMenuListNode(h6));
                }
            }


            if (parentNode != null && result)
            {
                parentNode.AddChild(cueSubitem);
            }


            return result;
        }


        
        /// <summary>
        /// Holds two fixed items that act on the selected path rather than a numbered one. They are
        /// bus-level and screen-only, and carry no path label.
        /// </summary>
        private MenuListNode CreateSelectedPathMenu()
        {
            var result = ToggleDomain("Selected Path");

            var h0 =
                new SoftKeyFunctionMenuItem(
                    "Input B Toggle", "SelectedPathSourceBInToggle",
                    AssignerRegularity.Regularity_BusPreComp, 
                    0, 0,
                    AssignerFunctionLocation.SCREEN_ONLY, true,
                    null, null, null);
            result.AddChild(new FunctionMenuListNode(h0));


            var h2 =
                new SoftKeyFunctionMenuItem(
                    "Path Global Recall Safe", "SelectedPathSnapshotProtect",
                    AssignerRegularity.Regularity_BusPreComp,
                    0, 0,
                    AssignerFunctionLocation.SCREEN_ONLY, true,
                    null, null, null);
            result.AddChild(new FunctionMenuListNode(h2));
            return result;
        }

        /// <summary>
        /// Called from AddLivePathFunctions. Unlike the other builders, it creates its "Input
        /// Select" node only when both the capability is present and a parent is given, so a probe
        /// builds nothing at all.
        /// </summary>
        private bool AddInputSelectFunctions(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            var result = false;

            if (PathRegularityConfig.HasIntercancellingABInputs(regularity))
            {
                result = true;

                if (parentNode != null)
                {
                    var subitem =
                        ToggleDomain("Input Select");

                    var h2 =
                        new SoftKeyFunctionMenuItem(
                            "Input A", "PressHold.SourceAIn", regularity, 
                            regular, 0, 
                            AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    subitem.AddChild(new FunctionMenuListNode(h2));

                    var h3 =
                        new SoftKeyFunctionMenuItem(
                            "Input B", "PressHold.SourceBIn", regularity, 
                            regular, 0, 
                            AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    subitem.AddChild(new FunctionMenuListNode(h3));

                    var h4 =
                        new SoftKeyFunctionMenuItem(
                            "Input B Toggle", "PressHold.SourceBInToggle", regularity, 
                            regular, 0, 
                            AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    subitem.AddChild(new FunctionMenuListNode(h4));


                    parentNode.AddChild(subitem);
                }
            }
            
            return result;
        }

        /// <summary>
        /// Live builder. Its order is Select Path, then the Input Select submenu, Mute, inserts and
        /// TB IN. It shares the probe and attach rules of AddPathFunctions, so an attached path
        /// submenu is never empty.
        /// </summary>
        private bool AddLivePathFunctions(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            MenuListNode subitem = null;
            if (parentNode != null)
            {
                subitem = ToggleDomain(pathLabel);
            }

            var result = false;



            if (PathRegularityConfig.IsLayerablePath(regularity))
            {
                result = true;

                if (subitem != null)
                {
                    var h0 =
                        new SoftKeyFunctionMenuItem(
                            "Select Path", "Follow.IsMasterSelectedPath", regularity, regular, 0, AssignerFunctionLocation.SCREEN_ONLY, true,
                            pathLabel, null, "Select");
                    subitem.AddChild(new FunctionMenuListNode(h0));
                }
            }



            // In probe mode subitem is null, so this call only reports whether the type has A/B
            // inputs. That alone can make the path submenu appear.
            result |= AddInputSelectFunctions(subitem, regularity, regular, pathLabel);



            if (PathRegularityConfig.HasMute(regularity))
            {
                result = true;

                if (subitem != null)
                {
                    var h0 =
                        new SoftKeyFunctionMenuItem(
                            "Mute", "FaderMute", regularity, regular, 0,
                            AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    subitem.AddChild(new FunctionMenuListNode(h0));
                }
            }


            if (PathRegularityConfig.HasOneOrMoreInserts(regularity))
            {
                result = true;

                if (subitem != null)
                {
                    // The label reflects the insert count. A type with two inserts gets "Insert A"
                    // followed by "Insert B", and a type with one insert gets a single "Insert".
                    var h0 =
                        new SoftKeyFunctionMenuItem(
                            PathRegularityConfig.HasTwoInserts(regularity) ? "Insert A" : "Insert",
                            "InsertInA", regularity, regular, 0,
                            AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    subitem.AddChild(new FunctionMenuListNode(h0));

                    if (PathRegularityConfig.HasTwoInserts(regularity))
                    {
                        var h1 =
                            new SoftKeyFunctionMenuItem("Insert B", "InsertInB", regularity,
                                regular, 0,
                                AssignerFunctionLocation.SCREEN_VISIBLE, true,
                                pathLabel, null, null);
                        subitem.AddChild(new FunctionMenuListNode(h1));
                    }
                }
            }


            // TB IN depends on the talkback-inject check, whereas the standard builder's talkback
            // group is gated by the tone/ident/talkback check.
            if (PathRegularityConfig.HasTalkbackInject(regularity))
            {
                result = true;

                if (subitem != null)
                {
                    var h0 =
                        new SoftKeyFunctionMenuItem(
                            "TB IN", "MomentaryTalkbackSwitch", regularity, regular, 0,
                            AssignerFunctionLocation.SCREEN_VISIBLE, true,
                            pathLabel, null, null);
                    subitem.AddChild(new FunctionMenuListNode(h0));
                }
            }
            

            if (parentNode != null && result)
            {
                parentNode.AddChild(subitem);
            }

            return result;
        }
    }
}
