/*
 * Builds the "Path Functions" menu tree, made of per-path soft-key items grouped by regularity.
 * The static constructor fixes, from the system options, which regularities appear under input
 * select and which under path select. EnableStream creates the root node and hands each regularity
 * list to AppendGroups with a builder delegate. PopulateRegularity first calls that builder with a
 * null parent to ask whether the regularity is supported, then calls it once per visible path to
 * add that path's items. TestOptions registers every used regularity with the path label monitor,
 * so that GetPathLabel can find real labels instead of falling back to display numbers.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    /// <summary>
    /// Provides menu items for the per-path functions and path selection status
    /// </summary>
    internal sealed class ConfigOptionsActivityService : DriveActivityService
    {
        /// <summary>
        /// The same constant is added to the path-select list as a regularity value and is also
        /// passed to FragmentNodeItems when each group node is finished.
        /// </summary>
        public const int managerList = 12;

        /// <summary>
        /// Filled once by the static constructor. With HasDryPaths false and only HasMatrices true,
        /// it holds Analog, AudiubusP, MicPath, the managerList value and ProcFunc, five entries.
        /// </summary>
        private static readonly AssignerRegularity[] pathSelectRegularities;

        /// <summary>
        /// Analog alone, or Analog and Digital when dry paths exist; Analog is also in the
        /// path-select list.
        /// </summary>
        private static readonly AssignerRegularity[] inputSelectRegularities;

        /// <summary>
        /// EnableStream holds this lock and PopulateRegularity takes it again on the same thread,
        /// which C# locks allow. The builder methods rely on it being held.
        /// </summary>
        private readonly object menuLock = new object();
        /// <summary>
        /// A call with a null parent node is a probe that adds nothing; it only reports whether the
        /// regularity gets a group. A call with a real parent appends that path's items.
        /// </summary>
        private delegate bool PathMenuItemBuilder(MenuListNode parentNode, AssignerRegularity regularity, int regular,
            string pathLabel);

        static ConfigOptionsActivityService()
        {
            // The base list depends only on HasDryPaths. The optional regularities below are
            // appended after it, so they always come last in the menu.
            var regularities = !Options.Options.HasDryPaths
                ? new List<AssignerRegularity>
                {
                    AssignerRegularity.Analog,
                    AssignerRegularity.AudiubusP,
                    AssignerRegularity.MicPath,
                    (AssignerRegularity)managerList
                }
                : new List<AssignerRegularity>
                {
                    AssignerRegularity.Analog,
                    AssignerRegularity.Digital,
                    AssignerRegularity.AudiubusP,
                    AssignerRegularity.Capture,
                    AssignerRegularity.MicPath,
                    AssignerRegularity.Playback,
                    (AssignerRegularity)managerList,
                    AssignerRegularity.SpareDsp
                };
            if (Options.Options.HasMatrices)
            {
                regularities.Add(AssignerRegularity.ProcFunc);
            }
            if (Options.Options.HasTalkbackPaths)
            {
                regularities.Add(AssignerRegularity.TkBackPath);
            }
            if (Options.Options.HasSoloBussesAndChans)
            {
                regularities.Add(AssignerRegularity.Solo);
            }
            if (Options.Options.HasTrackBusPaths)
            {
                regularities.Add(AssignerRegularity.TrackBus);
            }
            if (Options.Options.HasMixMinusPaths)
            {
                regularities.Add(AssignerRegularity.MixMinus);
            }
            // After this point the list is frozen into an array and never changes again.
            pathSelectRegularities = regularities.ToArray();

            inputSelectRegularities = Options.Options.HasDryPaths
                ? new[] { AssignerRegularity.Analog, AssignerRegularity.Digital }
                : new[] { AssignerRegularity.Analog };
        } // End of static initializer

        public ConfigOptionsActivityService()
        { } // End of constructor

        public void TestOptions()
        {
            // Need to have pathLabels monitor the right labels
            PathLabelsMonitor.MonitorRegularities(pathSelectRegularities.Union(inputSelectRegularities));
        } // End of method TestOptions

        // Returns the path label of the regular, or the display number if it has none
        private string GetPathLabel(AssignerRegularity regularity, int regular, int displayNumber)
        {
            // A path with no label shows its display number, so display number 7 becomes "7". The
            // invariant culture keeps the digits the same in every locale.
            return PathLabelsMonitor.GetPathLabel(regularity, regular)
                   ?? displayNumber.ToString(CultureInfo.InvariantCulture);
        } // End of method GetPathLabel

        // Builds the path functions menu
        public MenuListNode EnableStream()
        {
            var rootNode = FormatToolbox("Path Functions");

            MenuListNode inputSelectNode;
            // This stays null outside the live family; it is only used under the same IsLiveFamily
            // check below.
            MenuListNode pathSelectNode = null;

            // Live family systems get input select and path select subgroups
            if (Options.Options.IsLiveFamily)
            {
                inputSelectNode = FormatToolbox("Input Select");
                rootNode.AddChild(inputSelectNode);
                pathSelectNode = FormatToolbox("Path Select");
                rootNode.AddChild(pathSelectNode);
            }
            else
            {
                // Systems outside the live family have no subgroups, so the input-select groups
                // hang straight off the root.
                inputSelectNode = rootNode;
            }

            // The lock covers building every group, so the path label and number map lookups all
            // run under it.
            lock (menuLock)
            {
                AppendGroups(inputSelectNode, inputSelectRegularities, AddPathFunctionMenuItems);
                if (Options.Options.IsLiveFamily)
                {
                    AppendGroups(pathSelectNode, pathSelectRegularities, AddPathSelectMenuItem);
                }
                // The lock is released as the method returns.
                return rootNode;
            }
        } // End of method EnableStream

        private void AppendGroups(MenuListNode parentNode, AssignerRegularity[] regularities, PathMenuItemBuilder builder)
        {
            foreach (var regularity in regularities)
            {
                var groupNode = PopulateRegularity(regularity, builder);
                // The group is dropped when the probe rejected the regularity (null) or when it
                // has no visible paths, so no empty headings appear.
                if (groupNode != null && groupNode.ReadOnlyChildren.Count > 0)
                {
                    parentNode.AddChild(groupNode);
                }
            }
        } // End of method AppendGroups

        private MenuListNode PopulateRegularity(AssignerRegularity regularity, PathMenuItemBuilder builder)
        {
            lock (menuLock)
            {
                // Probe call. A false result skips the map lookups entirely.
                if (!builder(null, regularity, 0, null))
                {
                    return null;
                }
                var regularityNode = FormatToolbox(regularity.LongLabel());
                // This maps display numbers to regular numbers and is looked up by display number
                // below.
                var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
                var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

                // Display numbers are 1-based here. The visible list is indexed from zero; hidden
                // paths get no entry.
                for (var index = 1; index <= visibleDisplayNumbers.Count; index++)
                {
                    // With visible display numbers [1, 3, 4], the loop runs for index 1 to 3 and
                    // visits displays 1, 3 and 4; hidden display 2 gets no item.
                    var displayNumber = visibleDisplayNumbers[index - 1];
                    var regular = displayToRegular[displayNumber];
                    var pathLabel = GetPathLabel(regularity, regular, displayNumber);
                    builder(regularityNode, regularity, regular, pathLabel);
                }
                // The finished node goes through FragmentNodeItems, and its result, not
                // regularityNode itself, is what the caller adds to the menu.
                return regularityNode.FragmentNodeItems(managerList);
            }
        } // End of method PopulateRegularity

        // Assumes lock is held
        private bool AddPathFunctionMenuItems(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            // The broadcast check comes first, so a system flagged as both broadcast and live gets
            // the broadcast items.
            if (Options.Options.IsBroadcastFamily)
            {
                return AddBroadcastPathFunctions(parentNode, regularity, regular, pathLabel);
            }
            if (Options.Options.IsLiveFamily)
            {
                return AddLivePathFunctions(parentNode, regularity, regular, pathLabel);
            }
            // Neither family matched. After the assert, false is returned, so every probe fails
            // and no input-select groups are added.
            PriroraAssert.Assert(false, "Don't know how to build per-path path function menu items for this system");
            return false;
        } // End of method AddPathFunctionMenuItems

        // Assumes lock is held
        private bool AddBroadcastPathFunctions(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            // This check depends only on the regularity, so the probe and the per-path calls give
            // the same answer for every path of that regularity.
            if (!PathRegularityConfig.HasToneIdTbInject(regularity))
            {
                return false;
            }

            // Per-regular nodes
            if (parentNode != null)
            {
                // Each path gets its own submenu, titled with its label, holding three button
                // functions.
                var pathNode = FormatToolbox(pathLabel);

                var talkbackItem = new SoftKeyFunctionMenuItem("Talkback", "Momentary.Talkback",
                    regularity, regular, 0, AssignerFunctionLocation.Button, true, pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(talkbackItem));

                var identItem = new SoftKeyFunctionMenuItem("Ident", "Ident",
                    regularity, regular, 0, AssignerFunctionLocation.Button, true, pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(identItem));

                var toneItem = new SoftKeyFunctionMenuItem("Tone", "Tone",
                    regularity, regular, 0, AssignerFunctionLocation.Button, true, pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(toneItem));

                // The path node is attached only after all its children are added.
                parentNode.AddChild(pathNode);
            }
            return true;
        } // End of method AddBroadcastPathFunctions

        // Assumes lock is held
        private bool AddLivePathFunctions(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            // Only regularities with mutually cancelling A/B inputs get the input switching items.
            if (!PathRegularityConfig.HasIntercancellingABInputs(regularity))
            {
                return false;
            }

            // Per-regular nodes
            if (parentNode != null)
            {
                var pathNode = FormatToolbox(pathLabel);

                // All three items are button functions bound to this regularity and regular
                // number, with the path label passed through.
                var inputAItem = new SoftKeyFunctionMenuItem("Input A", "PressHold.SourceAIn",
                    regularity, regular, 0, AssignerFunctionLocation.Button, true, pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(inputAItem));

                var inputBItem = new SoftKeyFunctionMenuItem("Input B", "PressHold.SourceBIn",
                    regularity, regular, 0, AssignerFunctionLocation.Button, true, pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(inputBItem));

                var inputBToggleItem = new SoftKeyFunctionMenuItem("Input B Toggle", "PressHold.SourceBInToggle",
                    regularity, regular, 0, AssignerFunctionLocation.Button, true, pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(inputBToggleItem));

                parentNode.AddChild(pathNode);
            }
            return true;
        } // End of method AddLivePathFunctions

        // Assumes lock is held
        private bool AddPathSelectMenuItem(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            // Per-regular nodes
            if (parentNode != null)
            {
                // Show status of path
                var statusItem = new SoftKeyFunctionMenuItem(pathLabel, "Follow.IsMasterSelectedPath",
                    regularity, regular, 0, AssignerFunctionLocation.Led, true, pathLabel);
                // This is a single LED status item per path, added directly to the group with no
                // per-path submenu.
                parentNode.AddChild(new FunctionMenuListNode(statusItem));
            }
            // This always accepts the probe, so each path-select regularity yields a group
            // whenever it has visible paths.
            return true;
        } // End of method AddPathSelectMenuItem
    }
}
