/*
 * Builds a menu tree of soft-key path functions that operators can assign, grouped by path
 * regularity. The static constructor uses site options to fix two regularity sets:
 * allPathRegularities for path selection, and the smaller inputPathRegularities for input select,
 * talkback inject and tone/ident/talkback. SearchTextFile creates the root and, on live-family
 * systems, three group nodes, then fills each group through AddRegularityNodes with one
 * PathFunctionBuilder method. BuildRegularityNode first calls the builder with a null parent to
 * ask whether the regularity is supported, then calls it once per visible path to add items.
 * CloseSymbol passes the regularities to PathLabelsMonitor.MonitorRegularities, and GetPathLabel
 * reads labels from the same monitor, falling back to the display number.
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
using PRIRORA.ViewModel.MenuLists;
namespace ViewModel
{
    /// <summary>
    /// Compile path selection options to the list.  
    /// </summary>
    internal sealed class AddinListConditionSet : FunctionCollectionConditionSet
    {
        /// <summary>
        /// Passed as the second argument to FragmentNodeItems when each regularity node is
        /// finished.
        /// </summary>
        public const int activeOutput = 12;

        /// <summary>
        /// Every regularity offered under Path Select: the primary, input 1, battery and input 2
        /// groups in that order, then each optional family enabled in Options, appended in the
        /// order the static constructor tests them.
        /// </summary>
        private static readonly AssignerRegularity[] allPathRegularities;

        /// <summary>
        /// Regularities offered for input select, talkback inject and tone/ident/talkback: the
        /// primary group, plus the battery group when HasTalkbackInject is set. Every entry here
        /// also appears in allPathRegularities.
        /// </summary>
        private static readonly AssignerRegularity[] inputPathRegularities;

        /// <summary>
        /// Runs once before the class is first used, so option values that change afterwards are
        /// not reflected in either array.
        /// </summary>
        static AddinListConditionSet()
        {
            // With dry paths each physical path regularity is paired with its RENSAVIA input
            // regularity, so every group below holds one or two entries in a fixed order.
            var primaryPaths = !Options.Options.HasDryPaths ? new List<AssignerRegularity> { AssignerRegularity.PrimaryPath } : new List<AssignerRegularity> { AssignerRegularity.PrimaryPath, AssignerRegularity.PrimaryRensaviaInput12 };
            var inputOnePaths = !Options.Options.HasDryPaths ? new List<AssignerRegularity> { AssignerRegularity.Input1 } : new List<AssignerRegularity> { AssignerRegularity.Input1, AssignerRegularity.PrimaryRensaviaInput34 };
            var batteryPaths = !Options.Options.HasDryPaths ? new List<AssignerRegularity> { AssignerRegularity.BatteryPath } : new List<AssignerRegularity> { AssignerRegularity.BatteryPath, AssignerRegularity.BatteryRensaviaInput12 };
            var inputTwoPaths = !Options.Options.HasDryPaths ? new List<AssignerRegularity> { AssignerRegularity.Input2 } : new List<AssignerRegularity> { AssignerRegularity.Input2, AssignerRegularity.BatteryRensaviaInput34 };
            // Example: with dry paths and no optional families, allPaths holds eight entries:
            // PrimaryPath, PrimaryRensaviaInput12, Input1, PrimaryRensaviaInput34, BatteryPath,
            // BatteryRensaviaInput12, Input2, BatteryRensaviaInput34.
            var allPaths = primaryPaths.Concat(inputOnePaths).Concat(batteryPaths).Concat(inputTwoPaths).ToList();

            if (Options.Options.HasMatrices)
            {
                allPaths.Add(AssignerRegularity.TrackMatrixPaths);
            }

            if (Options.Options.HasTalkbackPaths)
            {
                allPaths.Add(AssignerRegularity.TalkbackPaths);
            }

            if (Options.Options.HasSoloBussesAndChans)
            {
                allPaths.Add(AssignerRegularity.MonitorSoloPathAndChannels);
            }

            if (Options.Options.HasTrackBusPaths)
            {
                allPaths.Add(AssignerRegularity.TrackSoloBusses);
            }

            if (Options.Options.HasMixMinusPaths)
            {
                allPaths.Add(AssignerRegularity.MixMinusPaths);
            }

            allPathRegularities = allPaths.ToArray();

            // With dry paths and HasTalkbackInject this gives PrimaryPath, PrimaryRensaviaInput12,
            // BatteryPath and BatteryRensaviaInput12; without HasTalkbackInject it gives only the
            // primary pair.
            inputPathRegularities = Options.Options.HasTalkbackInject ? 
                primaryPaths.Concat(batteryPaths).ToArray() :
                primaryPaths.ToArray();
        }

        /// <summary>
        /// Guards tree construction. A C# lock is reentrant, so BuildRegularityNode can take it
        /// again while SearchTextFile already holds it without deadlocking.
        /// </summary>
        private readonly object syncRoot = new object();

        public AddinListConditionSet()
        {
        }

        public void CloseSymbol()
        {
            // Union drops duplicates and keeps first-seen order. Because inputPathRegularities is
            // drawn from the primary and battery groups already in allPathRegularities, the result
            // has the same entries as allPathRegularities.
            PathLabelsMonitor.MonitorRegularities(allPathRegularities.Union(inputPathRegularities));
        }

        private string GetPathLabel(AssignerRegularity regularity, int regular, int displayNumber)
        {
            // When the monitor returns null, the display number is used in invariant culture; for
            // example, display number 7 gives "7".
            return PathLabelsMonitor.GetPathLabel(regularity, regular) ?? displayNumber.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds a new tree on every call and returns its root.
        /// </summary>
        public MenuListNode SearchTextFile()
        {
            var rootNode = AttachStub("Path Functions");

            MenuListNode targetNode = null;
            MenuListNode inputSelectNode = null;
            MenuListNode talkbackNode = null;
            MenuListNode pathSelectNode = null;

            if (Options.Options.IsLiveFamily)
            {
                // The three group nodes are attached to the root before they are filled, so they
                // stay in the tree even if no regularity adds children to them.
                inputSelectNode = AttachStub("Input Select");
                rootNode.AddChild(inputSelectNode);

                talkbackNode = AttachStub("Talkback");
                rootNode.AddChild(talkbackNode);

                pathSelectNode = AttachStub("Path Select");
                rootNode.AddChild(pathSelectNode);
            }
            else
            {
                // On other systems, tone, ident and talkback items attach directly under the root,
                // and no Path Select group exists.
                targetNode = rootNode;
            }

            lock (syncRoot)
            {
                if (Options.Options.IsLiveFamily)
                {
                    AddRegularityNodes(inputSelectNode, inputPathRegularities, AddInputSelectFunctions);
                    AddRegularityNodes(talkbackNode, inputPathRegularities, AddTalkbackInjectFunction);
                }
                else
                {
                    AddRegularityNodes(targetNode, inputPathRegularities, AddToneIdentTalkbackFunctions);
                }

                // pathSelectNode is non-null only on live-family systems, so path selection is
                // offered only there.
                if (pathSelectNode != null)
                {
                    AddRegularityNodes(pathSelectNode, allPathRegularities, AddPathSelectFunction);
                }

                return rootNode;
            }
        }

        /// <summary>
        /// Adds one child per regularity, in array order. It skips regularities the builder
        /// rejects, which come back as null, and returned nodes that have no children.
        /// </summary>
        private void AddRegularityNodes(MenuListNode parentNode, AssignerRegularity[] regularities, PathFunctionBuilder builder)
        {
            foreach (var regularity in regularities)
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
                // In this probe call, the null parent makes every builder only report whether the
                // regularity is supported, without adding items. An unsupported regularity yields
                // null here.
                if (!builder(null, regularity, 0, null))
                {
                    return null;
                }

                var regularityNode = AttachStub(regularity.LongLabel());

                // Both lookups come from the shared path-number viewer: one maps display numbers
                // to regular numbers, the other lists which display numbers are visible.
                var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);

                var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

                {
                    var count = visibleDisplayNumbers.Count;

                    for (var index = 1; index <= count; index++)
                    {
                        // Counts and entries both come from visibleDisplayNumbers, by position;
                        // hidden paths get no entry.
                        var displayNumber = visibleDisplayNumbers[index - 1];
                        var regular = displayToRegular[displayNumber];

                        var pathLabel = GetPathLabel(regularity, regular, displayNumber);

                        // Each builder's check depends only on the regularity, so once the probe
                        // has passed, these calls all return true and their result is ignored.
                        builder(regularityNode, regularity, regular, pathLabel);
                    }
                }

                // The node returned is whatever FragmentNodeItems produces from regularityNode,
                // the visible display numbers and activeOutput, so it need not be regularityNode
                // itself.
                return regularityNode.FragmentNodeItems(visibleDisplayNumbers, activeOutput);
            }
        }

        /// <summary>
        /// Soft Key Function available to operators depending on pre-assigned mechanism options.
        /// </summary>
        private bool AddToneIdentTalkbackFunctions(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            // Returning false before parentNode is touched lets the null-parent probe in
            // BuildRegularityNode drop the whole regularity.
            if (!PathRegularityConfig.HasToneIdTbInject(regularity))
            {
                return false;
            }

            // For each path this adds a node named by the path label, holding Talkback, Ident and
            // Tone items in that order; all three share the same regularity and regular number.
            if (parentNode != null)
            {
                var pathNode = AttachStub(pathLabel);

                var talkbackItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                    "Talkback",
                    "Momentary.Talkback",
                    regularity,
                    regular,
                    0,
                    AssignerFunctionLocation.SiteOptions,
                    true,
                    pathLabel);

                pathNode.AddChild(new FunctionMenuListNode(talkbackItem));

                var identItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                    "Ident",
                    "Ident",
                    regularity,
                    regular,
                    0,
                    AssignerFunctionLocation.SiteOptions,
                    true,
                    pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(identItem));

                var toneItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                    "Tone",
                    "Tone",
                    regularity,
                    regular,
                    0,
                    AssignerFunctionLocation.SiteOptions,
                    true,
                    pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(toneItem));

                parentNode.AddChild(pathNode);
            }

            return true;
        }

        /// <summary>
        /// Soft Key Function available to operators depending on pre-assigned mechanism options.
        /// </summary>
        private bool AddInputSelectFunctions(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            // Same probe contract as the other builders: the result depends only on the
            // regularity's configuration.
            if (!PathRegularityConfig.HasIntercancellingABInputs(regularity))
            {
                return false;
            }

            // Adds a path node holding Input A, Input B and Input B Toggle items, each a
            // press-and-hold function for the same path.
            if (parentNode != null)
            {
                var pathNode = AttachStub(pathLabel);

                var inputAItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                    "Input A",
                    "PressHold.SourceAIn",
                    regularity,
                    regular,
                    0,
                    AssignerFunctionLocation.SiteOptions,
                    true,
                    pathLabel);

                pathNode.AddChild(new FunctionMenuListNode(inputAItem));

                var inputBItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                    "Input B",
                    "PressHold.SourceBIn",
                    regularity,
                    regular,
                    0,
                    AssignerFunctionLocation.SiteOptions,
                    true,
                    pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(inputBItem));

                var inputBToggleItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                    "Input B Toggle",
                    "PressHold.SourceBInToggle",
                    regularity,
                    regular,
                    0,
                    AssignerFunctionLocation.SiteOptions,
                    true,
                    pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(inputBToggleItem));

                parentNode.AddChild(pathNode);
            }
            return true;
        }

        /// <summary>
        /// Soft Key Function available to operators depending on pre-assigned mechanism options.
        /// </summary>
        private bool AddTalkbackInjectFunction(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            if (!PathRegularityConfig.HasTalkbackInject(regularity))
            {
                return false;
            }

            // Unlike the other builders, this one puts the item straight under the regularity node
            // with no per-path subnode. The item is labelled with the path label and carries "TB
            // IN" as its last argument.
            if (parentNode != null)
            {
                var menuItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                    pathLabel, 
                    "MomentaryTalkbackSwitch", 
                    regularity,
                    regular, 
                    0,     
                    AssignerFunctionLocation.SiteOptions, 
                    true,
                    pathLabel,
                    null,
                    "TB IN");

                parentNode.AddChild(new FunctionMenuListNode(menuItem));

            }

            return true;
        }

        /// <summary>
        /// Soft Key Function available to operators depending on pre-assigned mechanism options.
        /// </summary>
        private bool AddPathSelectFunction(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            // There is no configuration check, so the probe never rejects a regularity. Items use
            // the QuickTab location rather than SiteOptions and carry "Select" as their last
            // argument.
            if (parentNode != null)
            {
                var menuItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                    pathLabel, 
                    "Follow.IsMasterSelectedPath", 
                    regularity, 
                    regular,
                    0,     
                    AssignerFunctionLocation.QuickTab, 
                    true, 
                    pathLabel,
                    null, 
                    "Select");

                parentNode.AddChild(new FunctionMenuListNode(menuItem));
            }

            return true;
        }

        /// <summary>
        /// Builder contract: with a null parentNode, only report whether the regularity is
        /// supported; otherwise add items for one path and return the same answer.
        /// </summary>
        private delegate bool PathFunctionBuilder(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel);
    }
}
