/*
 * Each instance registers a solo gain, a 0 dB button, a solo mute, one PaneDictionary per
 * PathSoloChan regular and a default main solo feed function with four switch mappings, then joins
 * a static list of all instances. The static constructor waits for the PathSoloChan regularity to
 * be created and then subscribes SearchBuilder to each solo chan path's urlInstance. On each such
 * update SearchBuilder rebuilds SplitDatabase from the paths' formats, reruns CopyProcess on every
 * instance and calls HideQueue. ChangeSymbol gives a path's gain, the solo gain applied only when
 * unmuted and that path's pane has RebuildPath set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class FileQueue : SolutionInfo
    {
        private readonly DeploymentResolver variableCache;
        private readonly StreamStream currentFilter;

     
        /// <summary>
        /// Every constructed instance is added here, so SearchBuilder reaches all of them when any
        /// solo chan path updates.
        /// </summary>
        private static readonly List<FileQueue> parentColor = new List<FileQueue>();
        /// <summary>
        /// Keyed by PathSoloChan regular from Min to Max inclusive; CopyTreeNode and ChangeSymbol
        /// read it.
        /// </summary>
        private readonly Dictionary<int, PaneDictionary> propStoreAvailable = new Dictionary<int, PaneDictionary>();

        /// <summary>
        /// Shared zero value that InsertSolution writes to the solo gain when the 0 dB button
        /// fires.
        /// </summary>
        private static readonly RealValueEventArgs filterSet = new RealValueEventArgs(0);

        public event EventHandler lockAvailable;

        protected void ChangeToolbar()
        {
            // Copying the delegate to a local first keeps a handler removed between the null check
            // and the call from causing a null invocation.
            EventHandler tmpEvnt = lockAvailable;
            if (tmpEvnt != null)
            {
                tmpEvnt(this, EventArgs.Empty);
            }
        }

        private MemoryManager wrapperEnabled;

        public MemoryManager DefaultPathSoloMainFeedPointFunction
        {
            get { return wrapperEnabled; }
            private set { this.wrapperEnabled = value; }
        }

        public double BuildEmulator
        {
            get
            {
                // Gives the solo gain while solo mute is off and 0 while it is on.
                return !currentFilter.CurrentBoolValue.BoolValue ? variableCache.ReplacePage : 0;
            }
        }

        static FileQueue()
        {
            // Paths are only reachable once the regularity exists, so subscription is deferred to
            // that callback; it is registered once, before the first instance is built.
            VectorList.IncreaseDeployment.CallWhenRegularityCreated(AssignerRegularity.PathSoloChan, InsertCondition);
        }

        public FileQueue(AssignerRegularity assigner, int regular)
            : base(assigner, regular, true, true)
        {
            int left;
            PathMainSoloFeedPoint other;

            StoreFunction(variableCache = new DeploymentResolver("SoloGain", assigner, regular, 0, this));

            StoreAssignerFunction(new LedEventTriggerSwitchAssignerFunction("SoloGain0dB", assigner, regular, 0, StandardLegends.ZeroGainLegends, InsertSolution, LedStatus.On, LedStatus.Flashing, LedColourType.Red));

            StoreFunction(currentFilter = new StreamStream("SoloMute", assigner, regular, 0, this), LedColourType.Yellow);

            // Inclusive bounds: with Min 1 and Max 4 the dictionary gets entries 1, 2, 3 and 4.
            for (left = AssignerRegularityHelper.Min(AssignerRegularity.PathSoloChan); left <= AssignerRegularityHelper.Max(AssignerRegularity.PathSoloChan); left++)
            {
                propStoreAvailable.Add(left, new PaneDictionary(left, this));
            }

            // Regular 1 defaults to BFeed, which the switches below label Post All; any other
            // regular defaults to AFeed, labelled Pre Fader.
            other = regular == 1 ? PathMainSoloFeedPoint.BFeed : PathMainSoloFeedPoint.AFeed;

            StoreFunction(DefaultPathSoloMainFeedPointFunction = new MemoryManager("DefaultMainSoloFeed", assigner, regular, 0, other));
            // These switches bind to the feed function by its id; the fourth toggles between AFeed
            // and BFeed and lights its LED On for BFeed.
            new EnumToSwitch<PathMainSoloFeedPoint>(DefaultPathSoloMainFeedPointFunction.GenericAssignerFunction.Id, "MainSoloFeedNone", new[] { "None" }, PathMainSoloFeedPoint.None, AssignerFunctionLocation.RightOfFunction);
            new EnumToSwitch<PathMainSoloFeedPoint>(DefaultPathSoloMainFeedPointFunction.GenericAssignerFunction.Id, "MainSoloFeedPreFader", new[] { "PreF", "Pre Fader" }, PathMainSoloFeedPoint.AFeed, AssignerFunctionLocation.RightOfFunction);
            new EnumToSwitch<PathMainSoloFeedPoint>(DefaultPathSoloMainFeedPointFunction.GenericAssignerFunction.Id, "MainSoloFeedPostAll", new[] { "PstA", "Post All" }, PathMainSoloFeedPoint.BFeed, AssignerFunctionLocation.RightOfFunction);
            new EnumToSwitch<PathMainSoloFeedPoint>(DefaultPathSoloMainFeedPointFunction.GenericAssignerFunction.Id, "MainSoloFeedTogglePostAll", new[] { "TgPA", "Toggle Post All" }, new List<PathMainSoloFeedPoint> { PathMainSoloFeedPoint.AFeed, PathMainSoloFeedPoint.BFeed }, new Dictionary<PathMainSoloFeedPoint, LedValueEventArgs> { { PathMainSoloFeedPoint.BFeed, LedValueEventArgs.On } }, AssignerFunctionLocation.RightOfFunction);

            // Once listed, this instance is rerun by SearchBuilder; the currentLog handler
            // refreshes every ComponentToken on each raise.
            parentColor.Add(this);
            currentLog += UncheckDockingPane;
            ComponentToken.DisableCommand(this);
        }

        private void PrintPath()
        {

        }
   
        private static void InsertCondition(AssignerRegularity assigner)
        {
            // Each existing solo chan path gets SearchBuilder on its urlInstance.
            foreach (PathFormatter path in ViewEmulator())
            {
                path.urlInstance += SearchBuilder;
            }
        }

        private static void SearchBuilder(PathFormatter parentLock)
        {
            // The HashSet keeps each non-null format once even when several paths return the same
            // one.
            var typeMap = new HashSet<Format>();

            foreach (var tmpPath in ViewEmulator())
            {
                var tmpType = tmpPath.ToggleDrive();
                if (tmpType != null)
                {
                    typeMap.Add(tmpType);
                }
            }

            SplitDatabase = typeMap.ToArray();

            foreach (FileQueue tmpSum in parentColor)
            {
                // Every instance reruns CopyProcess for the path that changed, after SplitDatabase
                // has been replaced.
                tmpSum.CopyProcess(null, parentLock);
            }

            HideQueue();
        }

        /// <summary>
        /// Finds the solo chan path for regular; with none it logs an error and returns without
        /// raising lockAvailable, else it saves that path and then raises lockAvailable.
        /// </summary>
        public void BuildCommand(int regular)
        {
            PathFormatter path = PublishTreeNode(regular);
            if (path == null)
            {
                activeSession.TraceEvent(TraceEventType.Error, 0, "Failed to find solo chan PathFormatter for regular {0}", regular);
                return;
            }
            SaveStub(null, path);
            ChangeToolbar();
        }

 
        /// <summary>
        /// Returns the RebuildPath flag of the pane for regular, or false after logging an error
        /// when regular has no pane.
        /// </summary>
        public bool CopyTreeNode(int regular)
        {
            var tmpRet = false;
            PaneDictionary tmpPD;
            if (!propStoreAvailable.TryGetValue(regular, out tmpPD))
            {
                activeSession.TraceEvent(TraceEventType.Error, 0, "BusFeedingSoloChan called with unknown SoloChannel {0}", regular);
            }
            else
            {
                tmpRet = tmpPD.RebuildPath;
            }
            return tmpRet;
        }

        private static PathFormatter PublishTreeNode(int regular)
        {
            return VectorList.IncreaseDeployment.BatchBuildComponent(AssignerRegularity.PathSoloChan, regular);
        }

        private static IEnumerable<PathFormatter> ViewEmulator(int? regular = null)
        {
            // A given regular yields just that one; otherwise Range takes a start and a count, so
            // Min 1 with NumRegulars 4 yields 1 to 4.
            var tmpRegs = regular != null
                ? new[] {regular.Value}
                : Enumerable.Range(AssignerRegularityHelper.Min(AssignerRegularity.PathSoloChan),
                    AssignerRegularityHelper.NumRegulars(AssignerRegularity.PathSoloChan));
            // The query is lazy, so paths are looked up again on each enumeration and missing ones
            // are dropped.
            return tmpRegs.Select(PublishTreeNode).Where(parentLock => parentLock != null);
        }

        protected override IEnumerable<PathFormatter> BuildDockingPane()
        {
            return ViewEmulator();
        }

        private void InsertSolution()
        {
            variableCache.SetValue(filterSet, false);
        }

        private void UpdateDockingPane()
        {
            // Collects the first item of every ExitFunction tuple across all paths, keeps only
            // ComponentToken instances and calls OpenDisk on each.
            foreach (var tmpUA in ViewEmulator().SelectMany(ExitFunction).Select(parentLock => parentLock.Item1 as ComponentToken).Where(managerCollection => managerCollection != null))
            {
                tmpUA.OpenDisk();
            }
        }

        private void UncheckDockingPane(object sender, EventArgs e)
        {
            UpdateDockingPane();
        }

        public override void SaveStub(SymbolManager symbol = null, PathFormatter path = null)
        {
            // The base save runs first so the refresh sees its result.
            base.SaveStub(symbol, path);
            UpdateDockingPane();
        }

        protected override double ChangeSymbol(PathFormatter path)
        {
            // dB starts at 0, so when the gain is not added the product below is 0 whatever the
            // base gives; with gain 2 and base 3 the result is 6, and while muted it is 0.
            var dB = 0.0;
            // The indexer throws KeyNotFoundException if the path's JoinDirectory has no pane
            // entry.
            if (!currentFilter.CurrentBoolValue.BoolValue && propStoreAvailable[path.JoinDirectory].RebuildPath)
            {
                dB += variableCache.ReplacePage;
            }
            dB *= base.ChangeSymbol(path);
            return dB;
        }
    }
}
