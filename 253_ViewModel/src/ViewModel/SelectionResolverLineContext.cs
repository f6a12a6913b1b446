/*
 * Builds the top soft-key selection panel as a tree of menu nodes, with one section per path
 * regularity that has functions. The static constructor fixes the ordered regularity list from
 * option flags. EditSelection registers that list for label monitoring, and DisableStream turns it
 * into menus. DisableStream picks one of two section builders by product family and passes it as a
 * delegate through GenerateForm to BatchBuildStream. BatchBuildStream first calls the builder with
 * a null parent as a probe, then once per visible path. The builders and their helpers add items
 * only when given a parent, but always report whether the regularity has any functions.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Options;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace ViewModel
{
    /// <summary>
    /// Filling in the selection panel. This is the uppermost panel in the soft key display.
    /// </summary>
    internal sealed class SelectionResolverLineContext : ConditionServiceLineContext
    {
        /// <summary>
        /// Ordered list of regularities used both for monitoring and for building sections; its
        /// order is the order of the sections in the panel.
        /// </summary>
        private static readonly AssignerRegularity[] valuesPosition;

        /// <summary>
        /// Runs once, so the option flags are read a single time, and their values at first use of
        /// the class fix the list from then on. With every flag off the list is Input, Output, Bus,
        /// Direct, Oscillator. With dry paths and all other flags on it holds fourteen entries,
        /// each dry type right after its base type.
        /// </summary>
        static SelectionResolverLineContext()
        {
            var inputs = Options.Options.HasDryPaths ? new List<AssignerRegularity> {AssignerRegularity.Input, AssignerRegularity.InputDry} : new List<AssignerRegularity> {AssignerRegularity.Input };    //  inputs

            var outputs = Options.Options.HasDryPaths ? new List<AssignerRegularity> { AssignerRegularity.Output, AssignerRegularity.OutputDry } : new List<AssignerRegularity> { AssignerRegularity.Output };//  outputs

            var busses = Options.Options.HasDryPaths ? new List<AssignerRegularity> { AssignerRegularity.Bus, AssignerRegularity.BusDry } : new List<AssignerRegularity> { AssignerRegularity.Bus };      //  busses

            var directs = Options.Options.HasDryPaths ? new List<AssignerRegularity> { AssignerRegularity.Direct, AssignerRegularity.DirectDry } : new List<AssignerRegularity> { AssignerRegularity.Direct };//  directs

            var all = inputs.ToList();
            all.AddRange(outputs);
            all.AddRange(busses);
            all.AddRange(directs);
            if (Options.Options.HasMatrices) all.Add(AssignerRegularity.MatrixInput);
            if (Options.Options.HasTalkbackPaths) all.Add(AssignerRegularity.Talkback);
            if (Options.Options.HasSoloBussesAndChans) all.Add(AssignerRegularity.MonitorPath);
            if (Options.Options.HasTrackBusPaths) all.Add(AssignerRegularity.TrackBus);
            if (Options.Options.HasMixMinusPaths) all.Add(AssignerRegularity.MinusStereo);
            // Oscillator is added whatever the flags are and is always the last entry.
            all.Add(AssignerRegularity.Oscillator);
            valuesPosition = all.ToArray();
        }

        /// <summary>
        /// Passed to FragmentNodeItems as its limit each time a section's node is fragmented.
        /// </summary>
        public const int lastTimer = 12;
        /// <summary>
        /// Private lock object guarding menu construction. DisableStream and BatchBuildStream both
        /// take it; C# locks are re-entrant, so the nested lock on the same thread does not block.
        /// </summary>
        private readonly Object valuesList = new Object();

        public SelectionResolverLineContext() : base(){}

        /// <summary>
        /// We expect to monitor for some number of paths
        /// </summary>
        public void EditSelection()
        {
            // Passes the same array the menu is built from, so the monitored regularities and the
            // panel sections cover the same set.
            PathLabelsMonitor.MonitorRegularities(valuesPosition);
        }

        private String BatchBuildDisk(AssignerRegularity captionID, int firstAddress, int rootLog)
        {
            // Falls back to the display number when the monitor has no label, so display number 3
            // without a label yields "3".
            return PathLabelsMonitor.GetPathLabel(captionID, firstAddress) ?? rootLog.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Constructor the menu list for the panel top panel.
        /// </summary>
        /// <returns></returns>
        public MenuListNode DisableStream()
        {
            var combiner = RegisterTextFile("Path Functions");

            lock (valuesList)
            {
                // The chosen builder decides what each section contains, and only live-family
                // builds also get the common Selected Path section in GenerateForm.
                if (Options.Options.IsLiveFamily)   // Live and Live-FOH
                {
                    GenerateForm(combiner, valuesPosition, this.UpdateCondition);
                }

                else
                {
                    GenerateForm(combiner, valuesPosition, this.FindMenu);
                }

                return combiner;
            }
        }

        /// <summary>
        /// Adds each non-empty section in list order, skipping it when BatchBuildStream returns
        /// null or the fragmented node has no children. The common section is inserted at index 0,
        /// ahead of all path sections. That happens only on live-family products when at least one
        /// section was added, so an empty panel stays empty.
        /// </summary>
        private void GenerateForm(MenuListNode captionID, AssignerRegularity[] firstAddress, DirectoryScopeLineContext rootLog)
        {
            var anyAdded = false;

            foreach (AssignerRegularity captionMask in firstAddress)
            {
                var node = BatchBuildStream(captionMask, rootLog);

                if (node != null && node.ReadOnlyChildren.Count > 0)
                {
                    captionID.AddChild(node);
                    anyAdded = true;
                }
            }

            if (Options.Options.IsLiveFamily & anyAdded)
            {
                // Add common section (covers all regularity types)        
                var commonMenu = RegisterAspect();
                captionID.InsertChild(0, commonMenu);
            }
        }

        /// <summary>
        /// Build a panel for a specific regularity type.
        /// e.g. For input,que or output regularity.
        /// </summary>
        /// <param name="captionID"></param>
        /// <param name="firstAddress"></param>
        /// <returns></returns>
        private MenuListNode BatchBuildStream(AssignerRegularity captionID, DirectoryScopeLineContext firstAddress)
        {
            lock (valuesList)
            {
                // Probe call: with a null parent the builder only reports whether this regularity
                // has any functions and adds nothing. A regularity without functions therefore
                // returns null before any path lookups.
                if (!firstAddress(null, captionID, 0, null))
                    return null;

                var nodeParent = RegisterTextFile(AssignerRegularityHelper.LongLabel(captionID));

                // regulars maps a display number to the path number used for labels and items,
                // while visibleDisplayNumbers lists only the paths to show, in display order.
                var regulars = PathNumMapViewer.TheViewer.GetDisplayToRegular(captionID);
                var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(captionID);

                var count = visibleDisplayNumbers.Count;

                // Walks the visible display numbers only; hidden paths get no entry.
                for (var column = 1; column <= count; column++)
                {
                    // column is one-based, hence the column - 1 index; with visible display
                    // numbers 2 and 5, the loop looks up regulars[2] and then regulars[5].
                    var displayNumber = visibleDisplayNumbers[column - 1];
                    var pathNumber = regulars[displayNumber];

                    var pathLabel = BatchBuildDisk(captionID, pathNumber, displayNumber);

                    // The return value is ignored here because the builder's checks depend only on
                    // the regularity, which already passed the probe. Each call appends one
                    // section for the path to nodeParent.
                    firstAddress(nodeParent, captionID, pathNumber, pathLabel);
                }

                //
                // CAUTION: This is a grotesque hack!
                //          We're going to fragment the menu list as required by the panels
                //

                return nodeParent.FragmentNodeItems(visibleDisplayNumbers, SelectionResolverLineContext.lastTimer);
            }
        }

        /// <summary>
        /// Signature shared by FindMenu and UpdateCondition: a null parentNode means report only,
        /// and a non-null one means also build a section named pathLabel and attach it.
        /// </summary>
        private delegate bool DirectoryScopeLineContext(MenuListNode parentNode, AssignerRegularity regularity, int regular, String pathLabel);

        /// <summary>
        /// Non-live section builder. It appends items in a fixed order: Mute; Talkback, Local
        /// Talkback, Ident and Tone; Input Tone; Insert and the optional InsertB; Cue; and finally
        /// the backfeed subsection. The section is attached only when at least one check passed, so
        /// a path without any function adds nothing.
        /// </summary>
        private bool FindMenu(MenuListNode captionID, AssignerRegularity firstAddress, int rootLog, string namesMap)
        {
            var hasFunctions = false;

            MenuListNode delayIndex = null;
            if (captionID != null)
            {
                // The section is named after the path label; the label is null only during the
                // probe, and then no node is created.
                delayIndex = RegisterTextFile(namesMap);
            }

            var functionLocation = AssignerFunctionLocation.SelectionPanel;

            if (PathRegularityConfig.HasMute(firstAddress))
            {
                hasFunctions = true;
                if (delayIndex != null)
                {
                    var mute = new SoftKeyFunctionMenuItem("Mute", "FaderMute", firstAddress, rootLog, 0, functionLocation, true, namesMap,null,null);
                    delayIndex.AddChild(new FunctionMenuListNode(mute));
                }
            }

            if (PathRegularityConfig.HasToneIdTbInject(firstAddress))
            {
                hasFunctions = true;
                if (delayIndex != null)
                {
                    // Add TB soft-key before Tone
                    var talkback = new SoftKeyFunctionMenuItem("Talkback", "Momentary.Talkback", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                    delayIndex.AddChild(new FunctionMenuListNode(talkback));

                    // Add LOCAL TALKBACK after Tb (since it is enabled by Tb)
                    var localTalkback = new SoftKeyFunctionMenuItem("Local Talkback", "Momentary.LocalTalkback", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                    delayIndex.AddChild(new FunctionMenuListNode(localTalkback));

                    // Add IDENT
                    var ident = new SoftKeyFunctionMenuItem("Ident", "Ident", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                    delayIndex.AddChild(new FunctionMenuListNode(ident));

                    // Add TONE
                    SoftKeyFunctionMenuItem toneItem = new SoftKeyFunctionMenuItem("Tone", "Tone", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                    delayIndex.AddChild(new FunctionMenuListNode(toneItem));
                }
            }

            if (PathRegularityConfig.HasInputTone(firstAddress))
            {
                hasFunctions = true;
                if (delayIndex != null)
                {
                    SoftKeyFunctionMenuItem inputTone = new SoftKeyFunctionMenuItem("Input Tone", "InputTone", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                    delayIndex.AddChild(new FunctionMenuListNode(inputTone));
                }
            }

            if (PathRegularityConfig.HasOneOrMoreInserts(firstAddress))
            {
                hasFunctions = true;

                if (delayIndex != null)
                {
                    var insertInA = new SoftKeyFunctionMenuItem("Insert", "InsertInA", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                    delayIndex.AddChild(new FunctionMenuListNode(insertInA));

                    if (PathRegularityConfig.HasTwoInserts(firstAddress))
                    {
                        var insertB = new SoftKeyFunctionMenuItem("InsertB", "InsertInB", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                        delayIndex.AddChild(new FunctionMenuListNode(insertB));
                    }
                }
            }

            if (PathRegularityConfig.HasCueInput(firstAddress))
            {
                hasFunctions = true;
                if (delayIndex != null)
                {
                    SoftKeyFunctionMenuItem maxItemLength = new SoftKeyFunctionMenuItem("Cue", "Cue", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                    delayIndex.AddChild(new FunctionMenuListNode(maxItemLength));
                }
            }

            // Called even when delayIndex is null, so the probe also counts backfeed control; the
            // |= keeps any earlier true result.
            hasFunctions |= FormatPane(delayIndex, firstAddress, rootLog, namesMap);

            // Attached only after all its children are added, so the parent receives the section
            // complete.
            if (captionID != null && hasFunctions) captionID.AddChild(delayIndex);

            return hasFunctions;
        }

        /// <summary>
        /// MENU LIST OPTION FORMAT:  Backfeed stuff goes at bottom of each section's menu-list
        /// </summary>
        /// <param name="captionID"></param>
        /// <param name="firstAddress"></param>
        /// <param name="rootLog"></param>
        /// <param name="namesMap"></param>
        /// <returns></returns>
        private bool FormatPane(MenuListNode captionID, AssignerRegularity firstAddress, int rootLog, string namesMap)
        {
            var hasFunctions = false;
            var functionLocation = AssignerFunctionLocation.SelectionPanel;

            MenuListNode backfeedSec = null;
            if (captionID != null)
            {
                // Backfeed items sit in their own nested node, which FindMenu adds as the last
                // child of the path section.
                backfeedSec = RegisterTextFile("Backfeed Controls");
            }

            if (PathRegularityConfig.HasBackfeedControl(firstAddress))
            {
                hasFunctions = true;
                if (backfeedSec != null)
                {
                    var autoCue = new SoftKeyFunctionMenuItem("AutoCue", "AutoCue", firstAddress,
                        rootLog, 0, functionLocation, true, namesMap, null, null);
                    backfeedSec.AddChild(new FunctionMenuListNode(autoCue));

                    var cueSection = new SoftKeyFunctionMenuItem("BF Cue", "Backfeed.Cue", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                    backfeedSec.AddChild(new FunctionMenuListNode(cueSection));

                    var soloSection = new SoftKeyFunctionMenuItem("BF Solo", "Backfeed.OutputSolo", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                    backfeedSec.AddChild(new FunctionMenuListNode(soloSection));

                    var talkbackSection = new SoftKeyFunctionMenuItem("BF TB", "Backfeed.Momentary.Talkback", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                    backfeedSec.AddChild(new FunctionMenuListNode(talkbackSection));

                    var talkbackLocalSection = new SoftKeyFunctionMenuItem("BF Local TB", "Backfeed.Momentary.LocalTalkback", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                    backfeedSec.AddChild(new FunctionMenuListNode(talkbackLocalSection));

                    var toneSection = new SoftKeyFunctionMenuItem("BF Tone", "Backfeed.Tone", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                    backfeedSec.AddChild(new FunctionMenuListNode(toneSection));

                    var identSecion = new SoftKeyFunctionMenuItem("BF Ident", "Backfeed.Ident", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                    backfeedSec.AddChild(new FunctionMenuListNode(identSecion));
                }
            }

            // When HasBackfeedControl is false, the created node is not attached and the method
            // returns false.
            if (captionID != null && hasFunctions) captionID.AddChild(backfeedSec);

            return hasFunctions;
        }

        /// <summary>
        /// Build the section that covers paths generically
        /// </summary>
        /// <returns></returns>
        private MenuListNode RegisterAspect()
        {
            var menuList = RegisterTextFile("Selected Path");

            // Uses FadersPanel with path number 0 and the focus strip location instead of a
            // section's regularity and path, unlike the per-path items.
            var inputBSwitch = new SoftKeyFunctionMenuItem("Input B Toggle", "SelectedPathSourceBInToggle",
                AssignerRegularity.FadersPanel, 0, 0, AssignerFunctionLocation.FocusStrip, true, null, null,null);

            menuList.AddChild(new FunctionMenuListNode(inputBSwitch));

            var recallSwitch = new SoftKeyFunctionMenuItem("Automation Recall Protect", "SelectedPathSnapshotProtect", AssignerRegularity.FadersPanel, 0, 0,
                AssignerFunctionLocation.FocusStrip, true, null, null,null);
            menuList.AddChild(new FunctionMenuListNode(recallSwitch));

            return menuList;
        }

        /// <summary>
        /// Adds an Input Select subsection with Input A, Input B and Input B Toggle when the
        /// regularity has intercancelling A/B inputs. The subsection is built and attached only
        /// when a parent is given, but the result is reported either way.
        /// </summary>
        private bool SortClient(MenuListNode captionID, AssignerRegularity firstAddress, int rootLog, string namesMap)
        {
            const AssignerFunctionLocation functionLocation = AssignerFunctionLocation.SelectionPanel;

            var hasFunctions = false;

            if (PathRegularityConfig.HasIntercancellingABInputs(firstAddress))
            {
                hasFunctions = true;
                if (captionID != null)
                {
                    var isABSection = RegisterTextFile("Input Select");
                    var inputA = new SoftKeyFunctionMenuItem("Input A", "PressHold.SourceAIn", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                    isABSection.AddChild(new FunctionMenuListNode(inputA));

                    var inputB = new SoftKeyFunctionMenuItem("Input B", "PressHold.SourceBIn", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                    isABSection.AddChild(new FunctionMenuListNode(inputB));

                    var inputBToggle = new SoftKeyFunctionMenuItem("Input B Toggle", "PressHold.SourceBInToggle", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                    isABSection.AddChild(new FunctionMenuListNode(inputBToggle));

                    captionID.AddChild(isABSection);
                }
            }

            return hasFunctions;
        }

        /// <summary>
        /// Specify a menu-list for the top panel belonging to a specific path regularity
        /// </summary>
        /// <param name="captionID">The parent menu to which all these function menu items will be added </param>
        /// <param name="firstAddress">The current regularity section.</param>
        /// <param name="rootLog">Some numeric value associated with this node</param>
        /// <param name="namesMap">Purely informational </param>
        /// <returns></returns>
        private bool UpdateCondition(MenuListNode captionID, AssignerRegularity firstAddress, int rootLog, string namesMap)
        {
            const AssignerFunctionLocation functionLocation = AssignerFunctionLocation.SelectionPanel;

            MenuListNode optional = null;
            if (captionID != null)
            {
                // Section named after the path label; during the probe it stays null and only the
                // result is computed.
                optional = RegisterTextFile(namesMap);
            }

            var hasFunctions = false;

            if (PathRegularityConfig.IsLayerablePath(firstAddress))
            {
                hasFunctions = true;
                if (optional != null)
                {
                    // Select Path uses the focus strip location and passes "Select" as the last
                    // argument, unlike the other items here, which use the selection panel and
                    // pass null.
                    var selectPath = new SoftKeyFunctionMenuItem("Select Path", "Follow.IsMasterSelectedPath", firstAddress,
                        rootLog, 0, AssignerFunctionLocation.FocusStrip, true, namesMap,null, "Select");
                    optional.AddChild(new FunctionMenuListNode(selectPath));
                }
            }

            // Places the Input Select subsection right after Select Path and before Mute; passing
            // optional through keeps the probe and the build consistent.
            hasFunctions |= SortClient(optional, firstAddress, rootLog, namesMap);

            if (PathRegularityConfig.HasMute(firstAddress))
            {
                hasFunctions = true;
                if (optional != null)
                {
                    var mute = new SoftKeyFunctionMenuItem("Mute", "FaderMute", firstAddress, rootLog, 0, functionLocation, true, namesMap,null,null);
                    optional.AddChild(new FunctionMenuListNode(mute));
                }
            }

            if (PathRegularityConfig.HasOneOrMoreInserts(firstAddress))
            {
                hasFunctions = true;

                if (optional != null)
                {
                    // The title depends on the insert count: a path with two inserts shows "Insert
                    // A" and "Insert B", and one with a single insert shows just "Insert".
                    var insertInA = new SoftKeyFunctionMenuItem(PathRegularityConfig.HasTwoInserts(firstAddress) ? "Insert A" : "Insert", "InsertInA", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                    optional.AddChild(new FunctionMenuListNode(insertInA));

                    if (PathRegularityConfig.HasTwoInserts(firstAddress))
                    {
                        var insertInB = new SoftKeyFunctionMenuItem("Insert B", "InsertInB", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                        optional.AddChild(new FunctionMenuListNode(insertInB));
                    }
                }
            }

            if (PathRegularityConfig.HasTalkbackInject(firstAddress))
            {
                hasFunctions = true;
                if (optional != null)
                {
                    var inj = new SoftKeyFunctionMenuItem("TB IN", "MomentaryTalkbackSwitch", firstAddress, rootLog, 0, functionLocation, true, namesMap, null, null);
                    optional.AddChild(new FunctionMenuListNode(inj));
                }
            }

            // Resulting order in a live-family section: Select Path, Input Select, Mute, inserts,
            // TB IN.
            if (captionID != null && hasFunctions) captionID.AddChild(optional);

            return hasFunctions;
        }
    }

}
