/*
 * Builds a menu tree of per-path function soft keys. The static constructor picks the path
 * regularities from Options flags once. LoadDrive creates the root and, on live-family systems,
 * two sub-folders, then fills them through AddRegularityNodes, which calls BuildRegularityNode for
 * each regularity with a builder delegate. Each builder is first called with a null parent as a
 * probe: false means that regularity gets no folder, while true makes it run once per visible path
 * to add items. DisconnectTextFile hands the union of both regularity sets to
 * PathLabelsMonitor.MonitorRegularities.
 */
using System.Collections.Generic;
using System.Linq;
using Options;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal sealed class DirectoryOptionsMemoryResolver : MenuItemAttributeMemoryResolver
    {
        /// <summary>
        /// Passed to FragmentNodeItems for every regularity folder built by BuildRegularityNode.
        /// </summary>
        public const int childSession = 12;
        /// <summary>
        /// Taken by LoadDrive and again inside BuildRegularityNode on the same thread, which works
        /// because C# lock is re-entrant.
        /// </summary>
        private readonly object syncLock = new object();
        
        /// <summary>
        /// Both arrays are filled once per process by the static constructor, so Options values
        /// that change later are not reflected here.
        /// </summary>
        private static readonly AssignerRegularity[] allRegularities;
        private static readonly AssignerRegularity[] inputSelectRegularities;
        static DirectoryOptionsMemoryResolver()
        {
            // With dry paths, each base regularity is followed by its Dry counterpart, and
            // optional regularities are appended after it in fixed order. For example, dry paths
            // plus matrices and nothing else gives 9 entries.
            var regularities = !Options.Options.HasDryPaths
                ? new List<AssignerRegularity>(new[] {AssignerRegularity.Radio, AssignerRegularity.Input, AssignerRegularity.Clock, AssignerRegularity.MonitorCom})
                : new List<AssignerRegularity>(new[]
                    {AssignerRegularity.Radio, AssignerRegularity.RadioDry, AssignerRegularity.Input, AssignerRegularity.InputDry, AssignerRegularity.Clock, AssignerRegularity.ClockDry, AssignerRegularity.MonitorCom, AssignerRegularity.MonitorComDry});
            if (Options.Options.HasMatrices)
                regularities.Add(AssignerRegularity.MatrixMonSendsComRecBk);
            if (Options.Options.HasTalkbackPaths)
                regularities.Add(AssignerRegularity.Talkback);
            if (Options.Options.HasSoloBussesAndChans)
                regularities.Add(AssignerRegularity.SoloBusChannel);
            if (Options.Options.HasTrackBusPaths)
                regularities.Add(AssignerRegularity.RecorderSlot);
            if (Options.Options.HasMixMinusPaths)
                regularities.Add(AssignerRegularity.MixMinus);
            allRegularities = regularities.ToArray();
            // Only Radio, plus RadioDry when dry paths exist, feed the per-path Input Select or
            // talkback folders.
            inputSelectRegularities = Options.Options.HasDryPaths
                ? new[] { AssignerRegularity.Radio, AssignerRegularity.RadioDry }
                : new[] { AssignerRegularity.Radio };
        }

        public void DisconnectTextFile()
        {
            // Union drops duplicates, so Radio and RadioDry, which sit in both arrays, are passed
            // once.
            PathLabelsMonitor.MonitorRegularities(allRegularities.Union(inputSelectRegularities));
        }
        
        private string GetPathLabel(AssignerRegularity regularity, int regular, int displayNumber)
        {
            // Falls back to the display number in invariant culture, so display number 7 with no
            // label shows as "7".
            return PathLabelsMonitor.GetPathLabel(regularity, regular) ?? displayNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public MenuListNode LoadDrive()
        {
            // DisposeBitmap returns a node that the named folder's children are added to, here and
            // in the builders below.
            var rootNode = DisposeBitmap("Path Functions");
            MenuListNode radioNode;
            MenuListNode physInputNode = null;
            // On other systems the input-select items go directly under the root, and
            // physInputNode stays null. It is never used there, because the second
            // AddRegularityNodes call is guarded by the same flag.
            if (Options.Options.IsLiveFamily)
            {
                radioNode = DisposeBitmap("Input Select");
                rootNode.AddChild(radioNode);
                physInputNode = DisposeBitmap("Path Select");
                rootNode.AddChild(physInputNode);
            }
            else
                radioNode = rootNode;

            lock (syncLock)
            {
                AddRegularityNodes(radioNode, inputSelectRegularities, BuildPerPathItems);
                if (Options.Options.IsLiveFamily)
                    AddRegularityNodes(physInputNode, allRegularities, BuildFollowMasterItem);
                return rootNode;
            }
        }

        private void AddRegularityNodes(MenuListNode parentNode, AssignerRegularity[] regularities, PathItemBuilder builder)
        {
            foreach (var regularity in regularities)
            {
                // Null comes back when the builder's probe rejects the regularity.
                var node = BuildRegularityNode(regularity, builder);
                // don't show empty folders
                if (node != null && node.ReadOnlyChildren.Count > 0)
                    parentNode.AddChild(node);
            }
        }
        
        private MenuListNode BuildRegularityNode(AssignerRegularity regularity, PathItemBuilder builder)
        {
            lock (syncLock)
            {
                // The probe passes a null parent and regular 0. Builders given a null parent add
                // nothing and only report whether the regularity is supported.
                if (!builder(null, regularity, 0, null))
                    return null;

                var child = DisposeBitmap(regularity.LongLabel());

                // displayToRegular is indexed by display number and gives the regular path number
                // that the builders and labels use.
                var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
                var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

                // Loops on the visible list's count, which it indexes; hidden paths get no entry.
                for (var i = 1; i <= visibleDisplayNumbers.Count; ++i)
                {
                    // i runs from 1 to Count, so i - 1 is the zero-based index. Visible numbers
                    // [2, 5] yield display numbers 2 and 5, each mapped through displayToRegular.
                    var displayNumber = visibleDisplayNumbers[i - 1];
                    int regular = displayToRegular[displayNumber];
                    var pathLabel = GetPathLabel(regularity, regular, displayNumber);

                    // The return value is ignored here; only the probe's result decides whether
                    // the folder exists.
                    builder(child, regularity, regular, pathLabel);
                }

                // AddRegularityNodes checks the returned node's children, so whatever
                // FragmentNodeItems returns is what gets attached.
                return child.FragmentNodeItems(childSession);
            }
        }

        /// <summary>
        /// Contract: a null parentNode means probe only, and the result says whether the regularity
        /// supports these items.
        /// </summary>
        private delegate bool PathItemBuilder(MenuListNode parentNode, AssignerRegularity regularity,
            int regular, string pathLabel);

        /// <summary>
        /// Broadcast is tested first, so a system flagged as both families gets talkback items. A
        /// system in neither family fails the assert and returns false, so no per-path folders are
        /// built.
        /// </summary>
        private bool BuildPerPathItems(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            if (Options.Options.IsBroadcastFamily)
                return BuildTalkbackItems(parentNode, regularity, regular, pathLabel);

            if (Options.Options.IsLiveFamily)
                return BuildInputSelectItems(parentNode, regularity, regular, pathLabel);

            PriroraAssert.Assert(false, "Don't know how to build per-path path function menu items for this system");
            return false;
        }

        /// <summary>
        /// Adds a folder named after the path with Talkback, Ident and Tone keys, each carrying the
        /// regularity, the regular number, index 0 and the Path location.
        /// </summary>
        private bool BuildTalkbackItems(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            if (!PathRegularityConfig.HasToneIdTbInject(regularity))
                return false;

            if (parentNode != null)
            {
                var pathNode = DisposeBitmap(pathLabel);
            
                var talkbackItem = new SoftKeyFunctionMenuItem("Talkback", "Momentary.Talkback", regularity, regular, 0, AssignerFunctionLocation.Path, true, pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(talkbackItem));
            
                var identItem = new SoftKeyFunctionMenuItem("Ident", "Ident", regularity, regular, 0, AssignerFunctionLocation.Path, true, pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(identItem));
            
                var toneItem = new SoftKeyFunctionMenuItem("Tone", "Tone", regularity, regular, 0, AssignerFunctionLocation.Path, true, pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(toneItem));
                parentNode.AddChild(pathNode);
            }
            return true;
        }

        /// <summary>
        /// Same shape as BuildTalkbackItems, but it is gated on A/B input support and adds the
        /// Input A, Input B and Input B Toggle keys.
        /// </summary>
        private bool BuildInputSelectItems(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            if (!PathRegularityConfig.HasIntercancellingABInputs(regularity))
                return false;

            if (parentNode != null)
            {
                var pathNode = DisposeBitmap(pathLabel);
            
                var inputAItem = new SoftKeyFunctionMenuItem("Input A", "PressHold.SourceAIn", regularity, regular, 0, AssignerFunctionLocation.Path, true, pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(inputAItem));
            
                var inputBItem = new SoftKeyFunctionMenuItem("Input B", "PressHold.SourceBIn", regularity, regular, 0, AssignerFunctionLocation.Path, true, pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(inputBItem));
            
                var inputBToggleItem = new SoftKeyFunctionMenuItem("Input B Toggle", "PressHold.SourceBInToggle", regularity, regular, 0, AssignerFunctionLocation.Path, true, pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(inputBToggleItem));
                parentNode.AddChild(pathNode);
            }
            return true;
        }
        
        /// <summary>
        /// Always returns true, so every regularity in allRegularities that has visible paths gets
        /// a folder. Each path becomes one key labelled with the path label, at the NextAudioInput
        /// location.
        /// </summary>
        private bool BuildFollowMasterItem(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel)
        {
            if (parentNode != null)
            {
                var newFunction = new SoftKeyFunctionMenuItem(pathLabel, "Follow.IsMasterSelectedPath", regularity, regular, 0, AssignerFunctionLocation.NextAudioInput, true, pathLabel);
                parentNode.AddChild(new FunctionMenuListNode(newFunction));
            }
            return true;
        }
    }
}
