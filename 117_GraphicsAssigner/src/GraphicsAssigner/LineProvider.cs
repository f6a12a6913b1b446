using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.PathNumberMapViewer;

namespace GraphicsAssigner
{
    /// <summary>
    /// Instances of this class present the overview graphics
    /// of the console to the GUI
    /// </summary>
    public class LineProvider: CommandSettings
    {
        /// <summary>
        /// Events that we should pay attention to
        /// </summary>
        private static readonly AssignerRegularity[] watchedRegularities =
            {
                AssignerRegularity.Faders, AssignerRegularity.PanLs, AssignerRegularity.PanFronts, AssignerRegularity.PanRs, AssignerRegularity.PanCs,
                AssignerRegularity.PanBacks, AssignerRegularity.PanLFs, AssignerRegularity.PanRears,
                AssignerRegularity.Locs,
                AssignerRegularity.Speakers,
                AssignerRegularity.RoutedPlusSpkrs, AssignerRegularity.Inputs
            };

        /// <summary>
        /// One list per entry of watchedRegularities, at the same index; the flat path index is the
        /// lists laid end to end in this order.
        /// </summary>
        private readonly List<RegularAndRegularity>[] paths = new List<RegularAndRegularity>[watchedRegularities.Length];
        /// <summary>
        /// Set by every map change; the worker keeps delaying until a full delay passes with no new
        /// signal.
        /// </summary>
        private readonly AutoResetEvent changeSignal = new AutoResetEvent(false);
        /// <summary>
        /// Access is guarded by locking the list itself, because the map change handler and the
        /// worker run on different threads.
        /// </summary>
        private readonly List<int> changedIndices = new List<int>(watchedRegularities.Count());
        /// <summary>
        /// Guards taskRunning together with the signal check, so that at most one update task runs
        /// at a time.
        /// </summary>
        private readonly object taskLock = new object();
        private readonly bool padLines;
        private bool taskRunning;
        /// <summary>
        /// Counts regularities that had no visible paths at construction; it only counts down and
        /// never rises again.
        /// </summary>
        private int emptyCount;
        private static SeverityTraceSource trace = new SeverityTraceSource("OverviewLayer");

        /// <summary>
        /// Delay before paths are updated
        /// </summary>
        private const int UpdateDelayMs = 1000;

        /// <summary>
        /// Construct and initialize the paths of the overview
        /// </summary>
        public LineProvider(bool padLines = true)
        {
            // padLines must be set before BuildPaths runs, since BuildPaths reads it.
            this.padLines = padLines;
            // Order matters: RoutedPlusSpkrs comes before Inputs in watchedRegularities, so its
            // list already exists when Inputs padding reads its count.
            for (int i = 0; i < watchedRegularities.Length; ++i)
            {
                paths[i] = BuildPaths(watchedRegularities[i]);
                if (!paths[i].Any())      // Eg Routeds appear only if routeds speakers are being used
                {
                    ++emptyCount;
                }
            }
            // Subscribed only after every list is filled, so a change handler never finds a null
            // slot.
            PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
        }

        /// <summary>
        /// Get the paths of the supplied type as a sequence of RegularAndRegularity
        /// </summary>
        public List<RegularAndRegularity> JoinSymbol(AssignerRegularity regularity)
        {
            // For a regularity that is not watched the index is -1, and the result is an empty
            // list.
            int index = IndexOfRegularity(regularity);
            if (index >= 0 && index < paths.Length)
            {
                List<RegularAndRegularity> strip = paths[index];
                // Entries are copied one by one, so callers cannot alter the cached lists.
                return strip.Select(CopyPath).ToList();
            }
            return new List<RegularAndRegularity>();
        }

        /// <summary>
        /// Boolean to indicate whether every type has visible paths or not.
        /// </summary>
        public bool AttachRegistry
        {
            get { return emptyCount == 0; }
        }

        /// <summary>
        /// Get the index of the supplied event
        /// </summary>
        static int IndexOfRegularity(AssignerRegularity regularity)
        {
            for (int i = 0; i < watchedRegularities.Length; ++i)
            {
                if (watchedRegularities[i] == regularity)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Get the paths of the supplied type that are visible in the current display,
        /// in display order.
        /// </summary>
        List<RegularAndRegularity> BuildPaths(AssignerRegularity regularity)
        {
            List<RegularAndRegularity> result = new List<RegularAndRegularity>();
            // The order from the viewer is dropped by the sort below; display order comes from
            // CompareDisplayOrder.
            List<int> visibleRegulars = PathNumMapViewer.TheViewer.GetVisibleRegulars(regularity);    // list of visible numbers in order of decreasing visibility
            foreach (int regular in visibleRegulars)
            {
                result.Add(new RegularAndRegularity(regularity, regular));
            }
            // List.Sort is not stable, so paths with equal display numbers may come out in any
            // order.
            result.Sort(CompareDisplayOrder);
            // Pad each type to whole lines.  Routed speakers are not padded;
            // their count is added to the inputs instead so that things line up better.
            if (padLines && regularity != AssignerRegularity.RoutedPlusSpkrs)
            {
                // Rows are twelve wide. Example: 14 faders leave 2, so 10 blanks are added, making
                // 24.
                const int numInLine = 12;

                // Inputs are padded on the combined count. Example: 5 routed plus 10 inputs gives
                // 15 % 12 = 3, so 9 blanks are added to the inputs.
                int left = (regularity == AssignerRegularity.Inputs)
                    ? (result.Count + paths[IndexOfRegularity(AssignerRegularity.RoutedPlusSpkrs)].Count) % numInLine
                    : result.Count % numInLine;

                if (left > 0)
                {
                    // Note: adding 0:0 (invalid id) to show a space.
                    for (int pp = 0; pp < numInLine - left; ++pp)
                    {
                        // Blank cells have regularity None and regular 0, and they count toward
                        // the flat indices and EnableControl.
                        result.Add(new RegularAndRegularity(AssignerRegularity.None, 0));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Accumulate changed indices and start changed task if changes are not already being monitored.
        /// </summary>
        void OnMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            // Changes to regularities that are not watched are ignored.
            int i = IndexOfRegularity(e.Regularity);
            if (i >= 0)
            {
                lock (changedIndices)
                {
                    // Duplicate changes are merged, so each list is rebuilt at most once per task
                    // run.
                    if (!changedIndices.Contains(i))
                    {
                        changedIndices.Add(i);
                    }
                }

                lock (taskLock)
                {
                    // The signal is set under taskLock so that the finishing continuation either
                    // sees it or sees taskRunning still true; a change is never lost.
                    changeSignal.Set();

                    if (!taskRunning)
                    {
                        taskRunning = true;
                        // The continuation decides whether to restart or to clear taskRunning;
                        // that is the only place it is cleared.
                        Task.Factory.StartNew(UpdatePathsTask, TaskCreationOptions.LongRunning).ContinueWith(OnUpdatePathsFinished);
                    }
                }
            }
        }

        void UpdatePathsTask()
        {
            try
            {
                CommandTableAspectToken.UncheckRegistry("UpdateRegularityTask");

                // mapChanged notification arrives too early...
                do
                {
                    // The task waits at least one full delay, and keeps waiting while more signals
                    // arrive within it, so a burst of changes becomes one rebuild.
                    Thread.Sleep(UpdateDelayMs);
                }
                while (changeSignal.WaitOne(0));

                int[] changed;
                lock (changedIndices)
                {
                    // A snapshot is taken and the list cleared under the lock; changes that arrive
                    // later are picked up by the next run.
                    changed = changedIndices.ToArray();
                    changedIndices.Clear();
                }

                bool becameComplete = false;
                bool pathsChanged = false;

                foreach (int index in changed)
                {
                    // This updates paths dictionary so that it reflects new PNMs
                    AssignerRegularity regularity = watchedRegularities[index];
                    // The slot is replaced with a new list rather than changed in place, so
                    // readers never see a list half rebuilt.
                    bool wasEmpty = !paths[index].Any();
                    paths[index] = BuildPaths(regularity);
                    // A rebuild counts emptyCount down only when an empty list gains paths.
                    if (emptyCount > 0 && wasEmpty && paths[index].Any())
                    {
                        emptyCount--;
                        if (emptyCount == 0)
                        {
                            becameComplete = true;
                        }
                    }
                    pathsChanged = true;
                }

                var handler = propStoreSet;
                if (becameComplete)
                {
                    // Start index 0 means every cached index is stale.
                    if (handler != null) handler(0, -1);
                }
                else if (pathsChanged && handler != null)
                {
                    // Report the lowest start index across all the types that
                    // have changed.  Clients of this event with a cache are
                    // expected to clear the cache for indices at or above it.
                    int numRegulars = Int32.MaxValue;
                    // The start of each changed type is the sum of the lengths of the types before
                    // it. Example: lists of 24 and 12 put type 2 at 36.
                    foreach (int changedIndex in changed)
                    {
                        int pos = 0;
                        for (int j = 0; j < changedIndex; ++j)
                        {
                            List<RegularAndRegularity> recipe = paths[j];
                            pos += recipe.Count;
                        }
                        numRegulars = Math.Min(numRegulars, pos);
                    }

                    handler(numRegulars, -1);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged rather than thrown, so the continuation still runs and
                // taskRunning is still handled.
                trace.TraceEvent(TraceEventType.Error, 0, "UpdateRegularityTask: {0}", e);
            }
            finally
            {
                CommandTableAspectToken.ShowDevice();
            }
        }

        void OnUpdatePathsFinished(Task task)
        {
            try
            {
                CommandTableAspectToken.UncheckRegistry("UpdateRegularityFinishedTask");

                lock (taskLock)
                {
                    // Handle case where change arrives while Task is completing
                    if (changeSignal.WaitOne(0))
                    {
                        // taskRunning stays true across the restart.
                        Task.Factory.StartNew(UpdatePathsTask, TaskCreationOptions.LongRunning).ContinueWith(OnUpdatePathsFinished);
                    }
                    else
                    {
                        taskRunning = false;
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "UpdateRegularityFinishedTask: {0}", e);
            }
            finally
            {
                CommandTableAspectToken.ShowDevice();
            }
        }

        /// <summary>
        /// Return description of path at supplied index
        /// </summary>
        public bool UpdateServer(int index, out int regular, out AssignerRegularity regularity)
        {
            regular = 0;
            regularity = AssignerRegularity.None;
            if (index < 0)
            {
                return false;
            }

            int nPaths = 0;

            for (int i = 0; i < watchedRegularities.Length; ++i)
            {
                List<RegularAndRegularity> path = paths[i];

                int next = nPaths + path.Count;
                // The flat index is found by walking the lists in watched order. Example: with
                // lengths 24 and 12, index 30 is entry 6 of the second list.
                if (index < next)
                {
                    regular = path[index - nPaths].Regular;
                    regularity = path[index - nPaths].Regularity;
                    return true;
                }
                nPaths = next;
            }

            return false;
        }

        /// <summary>
        /// Return number of paths.
        /// </summary>
        public int EnableControl()
        {
            int cntPaths = 0;
            for (int i = 0; i < watchedRegularities.Length; ++i)
            {
                List<RegularAndRegularity> path = paths[i];
                cntPaths += path.Count;
            }
            return cntPaths;
        }

        /// <summary>
        /// Return last path on the paths list.
        /// </summary>
        public bool CleanStub(out int regular, out AssignerRegularity regularity)
        {
            regular = 0;
            regularity = AssignerRegularity.None;
            for (int i = watchedRegularities.Length - 1; i >= 0; --i)
            {
                List<RegularAndRegularity> path = paths[i];
                // Empty trailing lists are skipped, so the result is the last entry of the last
                // list that is not empty, blank padding included.
                RegularAndRegularity rsn = path.LastOrDefault();
                if (rsn != null)
                {
                    regular = rsn.Regular;
                    regularity = rsn.Regularity;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Return index of first path whose child Regularity and Regular eqaul their respective counterparts in the arguments and hase index >= index.
        /// Return -1 if no such path exists.
        /// </summary>
        public int ReplaceDeployment(int index, int regular, AssignerRegularity regularity)
        {
            int nPaths = 0;

            for (int i = 0; i < watchedRegularities.Length; ++i)
            {
                List<RegularAndRegularity> path = paths[i];

                int next = nPaths + path.Count;
                // Lists that end before index are skipped; inside a list, entries before index are
                // excluded by the nPaths + j check.
                if (index < next)
                {
                    for (int j = 0; j < path.Count; ++j)
                    {
                        if (regular == path[j].Regular && regularity == path[j].Regularity &&
                            nPaths + j >= index)
                        {
                            return nPaths + j;
                        }
                    }
                }
                nPaths = next;
            }
            return -1;
        }

        public int UncheckEmulator()
        {
            return -1;
        }

        public event ProcessHelper propStoreSet;

        event ConditionList CommandSettings.ListPane
        {
            add { }
            remove { }
        }

        event ConfigEditor CommandSettings.Exit
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Return a copy of the supplied path.
        /// </summary>
        static private RegularAndRegularity CopyPath(RegularAndRegularity path)
        {
            return new RegularAndRegularity(path.Regularity, path.Regular);
        }

        /// <summary>
        /// Comparison function for sorting
        /// </summary>
        static private int CompareDisplayOrder(RegularAndRegularity x, RegularAndRegularity y)
        {
            // Paths with no display number (-1) sort ahead of all numbered paths.
            int ordinalX = PathNumMapViewer.TheViewer.GetDisplayNumber(x.Regularity, x.Regular);
            int ordinalY = PathNumMapViewer.TheViewer.GetDisplayNumber(y.Regularity, y.Regular);
            if (ordinalX < ordinalY)
            {
                return -1;
            }
            if (ordinalX > ordinalY)
            {
                return 1;
            }
            return 0;
        }
    }
}
