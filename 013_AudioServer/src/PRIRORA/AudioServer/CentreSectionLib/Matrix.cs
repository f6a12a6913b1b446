/*
 * Models an audio matrix with up to lastPath input legs and a variable list of output channels,
 * which it takes from and returns to a shared Matrices pool. ToggleStream sets the input count,
 * LoadPage sets the output count, and AttachIcon restores both from a Snapshot by calling
 * ToggleStream and then PublishPath. The source for each input leg is stored in previousWrapper,
 * and EditQueue pushes those sources to every matrix summer block found on the output channels'
 * paths. The channel list is guarded by rootWrapper, and code outside the lock works on copies.
 * Every change sets a dirty flag, which DisableAddin clears.
 */
namespace PRIRORA.AudioServer.CentreSectionLib
{
    using global::AudioServer;
    using SolraLor;
    using PRIRORA.RoutingEngine.IO;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;

    using AudioEngineLib;
    using ConsoleIO;
    using ConsoleRouting.RemoteClientSupport;
    using DspIO;
    using NetworkTypes;
    using RoutingAssignerArgs = global::PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using Severity;
    using UtilsLib;

    internal class Matrix : IRoutable, IIndexed<int>, IDspDest, IHasLegs
    {
        #region Fields

        /// <summary>
        /// The maximum number of input legs; it sizes previousWrapper and bounds both ToggleStream
        /// and a snapshot's NumInputs.
        /// </summary>
        public const int lastPath = 32;

        /// <summary>
        /// The matrix number, used for the registry range, the slot name and trace messages.
        /// </summary>
        private readonly int addressAvailable;
        /// <summary>
        /// The pool that hands out channels (OrderNetwork, CleanRegistry) and takes them back
        /// (EditNetwork).
        /// </summary>
        private readonly Matrices variableToken;
        /// <summary>
        /// The output channels in order; its Count is the output count, and it is read and written
        /// only under rootWrapper.
        /// </summary>
        private readonly List<PathLib.PathFormatter> managerLength;
        private readonly object rootWrapper = new object();

        /// <summary>
        /// One source per 0-based input leg, all starting as SILENCE; entries at or beyond the
        /// input count are kept but never sent to summers.
        /// </summary>
        private readonly List<int> previousWrapper = new List<int>(Enumerable.Repeat(FixedRoutes.SILENCE, lastPath));

        /// <summary>
        /// The current input count, always between 0 and lastPath, and changed only by
        /// ToggleStream.
        /// </summary>
        private int sessionToken;

        // IOActions relating to these settings (read-only)
        private readonly MatrixInputCountFunction dataCollection;
        private readonly MatrixOutputCountFunction firstPath;
        private readonly ConfigSerializer activeUserData;

        private bool versionID;

        public const int propStoreCollection = 1;

        #endregion

        #region Constructors

        /// <summary>
        /// The order of steps matters: managerLength must exist before MatrixOutputCountFunction is
        /// built, because its constructor reads RemoveDisk.
        /// </summary>
        public Matrix(AssignerRegularity nameToken, int reasonCount, Matrices syncObjectLength)
        {
            this.addressAvailable = reasonCount;
            this.variableToken = syncObjectLength;
            this.managerLength = new List<PathLib.PathFormatter>();
            this.sessionToken = 0;

            // Add logical dests so that other AudioServer instances can route through this instance.
            this.SortStore();

            // Add device with settings
            this.dataCollection = new MatrixInputCountFunction("NumInputs", nameToken, reasonCount, 0, this, 0, lastPath);
            this.firstPath = new MatrixOutputCountFunction("NumOutputs", nameToken, reasonCount, 0, this, 0, ViewImage);
            this.activeUserData = new ConfigSerializer("OutputChannels", nameToken, reasonCount, 0, this);

            // Add named sources
            for (int leg = 1; leg <= lastPath; leg++)
            {
                // One name function per leg 1..lastPath; the leg passed here is 1-based, while
                // previousWrapper is 0-based.
                var name = new SourceNameAssignerFunction("InputRouteName", nameToken, reasonCount, leg, (IDspDest)this, leg /* note: 1-based */);
            }
        }

        #endregion

        #region Logging

        /// <summary>
        /// Used only for the information-level channel list in LoadPage; the other messages go to
        /// Matrices.idInitialized.
        /// </summary>
        private static readonly SeverityTraceSource sessionPosition =
            new SeverityTraceSource("CentreSectionLib.Matrix", SourceLevels.Information);

        #endregion

        #region Properties

        public static int ViewImage
        {
            get
            {
                return AssignerRegularityHelper.Max(AssignerRegularity.NotSet);
            }
        }

        private bool SnapshotDataChanged
        {
            get
            {
                return this.versionID;
            }

            set
            {
                this.versionID = value;
            }
        }

        /// <summary>
        /// The slot name derived from the matrix number, used when SortStore registers the range.
        /// </summary>
        public string HideAction
        {
            get
            {
                return Matrices.CloneFunction(this.addressAvailable);
            }
        }

        public int nextWindow
        {
            get
            {
                return this.sessionToken;
            }
        }

        /// <summary>
        /// The value can go stale once the lock is released, which is why LoadPage rereads Count
        /// inside the lock before it removes channels.
        /// </summary>
        public int RemoveDisk
        {
            get
            {
                lock (this.rootWrapper)
                {
                    return this.managerLength.Count;
                }
            }
        }

        // FreeTextFile copy.
        public List<PathLib.PathFormatter> FreeTextFile
        {
            // Returns a new list built under the lock, so callers can enumerate it while other
            // threads change managerLength; the PathFormatter objects themselves are the same
            // instances.
            get
            {
                lock (this.rootWrapper)
                {
                    return new List<PathLib.PathFormatter>(this.managerLength);
                }
            }
        }

        /// <summary>
        /// Only the InsertPath paths; EditQueue routes sources to these.
        /// </summary>
        private IEnumerable<PathLib.Path> BuildControl
        {
            get
            {
                return this.FreeTextFile.SelectMany(op => op.InsertPath);
            }
        }

        /// <summary>
        /// Like BuildControl but also adds each channel's UpdateWindow path, so enabling and
        /// resetting legs reach more summers than routing does.
        /// </summary>
        private IEnumerable<PathLib.Path> IncreaseOptions
        {
            get
            {
                return this.FreeTextFile.SelectMany(
                    op => op.InsertPath.OfType<PathLib.Path>().Concat<PathLib.Path>(new[] { op.UpdateWindow }));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only the legs between the old and new counts are touched, and only one of the two loops
        /// runs. For example, going 4→6 or 6→4 silences legs 4 and 5 and resets their functions.
        /// </summary>
        public void ToggleStream(int nameToken)
        {
            PriroraAssert.Assert(nameToken >= 0);
            PriroraAssert.Assert(nameToken <= lastPath);

            int oldCount = sessionToken;

            if (nameToken != oldCount)
            {
                sessionToken = nameToken;
                // Raises NumLegsChanged after sessionToken is updated, so handlers read the new
                // count, but before the changed legs are silenced.
                this.BuildDialog();

                for (int leg = oldCount; leg < nameToken; leg++)
                {
                    this.OpenProcess(leg);
                    this.CloseProject(leg);
                }

                for (int leg = nameToken; leg < oldCount; leg++)
                {
                    this.OpenProcess(leg);
                    this.CloseProject(leg);
                }

                this.dataCollection.DisposeConfig();

                // Reapplies the enabled flags for all legs against the new count.
                this.CheckPane();

                this.SnapshotDataChanged = true;
            }
        }

        /// <summary>
        /// Growing asks the pool for one channel per missing output and skips nulls, so the result
        /// can be short. For example, going from 2 to 5 with one null reply leaves 4 outputs.
        /// Shrinking removes channels from the end of the list.
        /// </summary>
        public void LoadPage(int nameToken)
        {
            PriroraAssert.Assert(nameToken >= 0);

            int currentCount = this.RemoveDisk;

            if (nameToken != currentCount)
            {
                if (nameToken > currentCount)
                {
                    // Channels are gathered before the lock is taken, so OrderNetwork runs
                    // unlocked.
                    var chans = new List<PathLib.PathFormatter>();

                    for (int i = 1; i <= (nameToken - currentCount); i++)
                    {
                        PathLib.PathFormatter chan = this.variableToken.OrderNetwork();

                        if (chan != null)
                        {
                            chans.Add(chan);
                        }
                    }

                    lock (this.rootWrapper)
                    {
                        this.managerLength.AddRange(chans);
                    }
                }
                else if (nameToken < currentCount)
                {
                    var chans = new List<PathLib.PathFormatter>();

                    lock (this.rootWrapper)
                    {
                        // The count is reread under the lock because it may have changed since
                        // RemoveDisk. Nothing is removed unless 0 < removeCount ≤ count.
                        currentCount = this.managerLength.Count;
                        int removeCount = currentCount - nameToken;

                        if ((removeCount > 0) && (removeCount <= currentCount))
                        {
                            int start = currentCount - removeCount;

                            chans = this.managerLength.GetRange(start, removeCount);
                            this.managerLength.RemoveRange(start, removeCount);
                        }
                    }

                    // Channels go back to the pool outside the lock.
                    foreach (PathLib.PathFormatter chan in chans)
                    {
                        this.variableToken.EditNetwork(chan);
                    }
                }

                // The rebuild runs whenever the requested count differed, even if the pool
                // supplied no channels.
                this.NavigateCondition();
                this.SnapshotDataChanged = true;

                // The text is built only when information tracing is on.
                if (Matrix.sessionPosition.Switch.ShouldTrace(TraceEventType.Information))
                {
                    var text = new StringBuilder();
                    lock (this.rootWrapper)
                    {
                        this.managerLength.ForEach(op => text.Append(op.IncreaseServer).Append(" "));
                    }

                    Matrix.sessionPosition.TraceEvent(TraceEventType.Information, 0, "Matrix {0} now uses MatrixChans: {1}", this.addressAvailable, text);
                }
            }
        }

        /// <summary>
        /// Expects an empty matrix. Each channel the pool accepts is kept, and any rejection makes
        /// the result false without undoing the channels already added.
        /// </summary>
        public bool PublishPath(IEnumerable<PathLib.PathFormatter> nameToken)
        {
            PriroraAssert.Assert(this.RemoveDisk == 0);

            lock (this.rootWrapper)
            {
                PriroraAssert.Assert(this.managerLength.Count == 0);
            }

            bool allAdded = true;

            foreach (PathLib.PathFormatter chan in nameToken)
            {
                if (this.variableToken.CleanRegistry(chan))
                {
                    lock (this.rootWrapper)
                    {
                        this.managerLength.Add(chan);
                    }
                }
                else
                {
                    allAdded = false;
                }
            }

            this.NavigateCondition();
            this.SnapshotDataChanged = true;

            return allAdded;
        }

        /// <summary>
        /// The steps run in this order: the pool's SaveDisk, routing every leg onto the current
        /// outputs, enabling legs, then refreshing the output count function and the
        /// ConfigSerializer.
        /// </summary>
        private void NavigateCondition()
        {
            this.variableToken.SaveDisk();
            this.EditQueue();
            this.CheckPane();

            // (re)build specific Outs.
            this.firstPath.DisposeConfig();
            this.activeUserData.DisconnectToolbox();
        }

        /// <summary>
        /// For every summer, legs 1..lastPath are enabled exactly when leg ≤ input count. With 3
        /// inputs, legs 1–3 get true and 4–32 get false.
        /// </summary>
        private void CheckPane()
        {
            int[] legs = Enumerable.Range(1, Matrix.lastPath).ToArray();
            int numInputs = this.nextWindow;

            foreach (WindowQueue meter in this.ViewPartition(this.IncreaseOptions))
            {
                foreach (int leg in legs)
                {
                    // Note: 1-based.
                    meter.FindSymbol(leg, (leg <= numInputs));
                }
            }
        }

        /// <summary>
        /// Takes a 0-based leg and passes leg + 1 to ExitProcess; every function returned is Reset.
        /// </summary>
        private void CloseProject(int nameToken)
        {
            foreach (WindowQueue meter in this.ViewPartition(this.IncreaseOptions))
            {
                foreach (var function in meter.ExitProcess(nameToken + 1))
                {
                    function.Reset();
                }
            }
        }

        #endregion

        #region ISynchronizable interface

        /// <summary>
        /// Reports the dirty flag and logs the result at verbose level.
        /// </summary>
        public bool UnregisterDrive
        {
            get
            {
                bool changed = this.SnapshotDataChanged;

                Matrices.idInitialized.TraceEvent(TraceEventType.Verbose, 0, (changed ? "Detected unsaved data." : "No unsaved data."));

                return changed;
            }
        }

        /// <summary>
        /// Clears the dirty flag; ToggleStream, LoadPage and PublishPath set it again.
        /// </summary>
        public void DisableAddin()
        {
            this.SnapshotDataChanged = false;
        }

        #endregion

        #region ISnapshotable interface

        /// <summary>
        /// Each read builds a new Snapshot of the current state.
        /// </summary>
        public Snapshot SplitReference
        {
            get
            {
                Matrices.idInitialized.TraceEvent(TraceEventType.Verbose, 0, "Taking snapshot of Matrix {0}.", this.addressAvailable);

                return new Snapshot(this);
            }
        }

        /// <summary>
        /// The input count is applied before the output checks and stays in place if a later check
        /// fails. For example, with 3 saved outputs and one unresolved id, 2 ≠ 3 returns false,
        /// leaving the new input count and no outputs.
        /// </summary>
        public bool AttachIcon(Snapshot nameToken)
        {
            PriroraAssert.Assert(nameToken != null);

            // Check for sensible inputs?
            if ((nameToken.NumInputs < 0) || (nameToken.NumInputs > Matrix.lastPath))
            {
                Matrices.idInitialized.TraceEvent(TraceEventType.Error, 0, "Attempt to load Matrix Snapshot with invalid # inputs ({0})", nameToken.NumInputs);

                return false;
            }

            this.ToggleStream(nameToken.NumInputs);

            // Check all outs does not already have PathFormatter(s).
            if (this.RemoveDisk != 0)
            {
                Matrices.idInitialized.TraceEvent(TraceEventType.Error, 0, "Attempt to load Matrix Snapshot, but Matrix already has outputs");

                return false;
            }

            IEnumerable<PathLib.PathFormatter> found =
                nameToken.MatrixChanRegulars.Select(op => DiskLoader.IncreaseProject.ConnectPath(AssignerRegularity.NotSet, op)).Where(op => op != null);

            // Reuses the sequence when it is already an array; otherwise it is enumerated once
            // here.
            var chans = found as PathLib.PathFormatter[] ?? found.ToArray();
            if (chans.Length != nameToken.NumOutputs)
            {
                Matrices.idInitialized.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Attempt to load Matrix Snapshot but failed to find all PathFormatters (have {0} need {1}).",
                    chans.Length,
                    nameToken.NumOutputs);

                return false;
            }

            return this.PublishPath(chans);
        }

        #endregion

        #region IHasLegs implementation.

        /// <summary>
        /// Event - Matrix numLegs changed.
        /// </summary>
        public event EventHandler<LegsConfigChangeEventArgs> NumLegsChanged;

        /// <summary>
        /// The null-conditional call leaves the event unraised when there are no subscribers.
        /// </summary>
        private void ExitTextFile(LegsConfigChangeEventArgs nameToken)
        {
            this.NumLegsChanged?.Invoke(this, nameToken);
        }

        #endregion

        #region IDspDest implementation 

        public SolraLor.ILabelsFormat FormatLabeller
        {
            get { return null; }
        }

        /// <summary>
        /// The matrix registers itself as its only dest, with index 1.
        /// </summary>
        public int Index { get { return 1; } }

        public string RouteName { get { return "Input"; } }

        public RoutingAssignerArgs.RoutingPoint RoutingPoint { get { return RoutingAssignerArgs.RoutingPoint.SolraLor; } }

        /// <summary>
        /// The first argument is the source and the second is the 0-based leg. An out-of-range leg
        /// is logged and returns false. Otherwise the source is stored and only that leg is pushed
        /// to the summers.
        /// </summary>
        bool IDspDest.MakeInputRoute(int nameToken, int reasonCount)
        {
            if ((reasonCount < 0) || (reasonCount >= previousWrapper.Count))
            {
                Matrices.idInitialized.TraceEvent(TraceEventType.Error, 0, "MakeInputRoute called with invalid leg {0}", reasonCount);

                return false;
            }
            else
            {
                previousWrapper[reasonCount] = nameToken;
                return this.EditQueue(reasonCount);
            }
        }

        /// <summary>
        /// Clearing a leg means routing SILENCE to it.
        /// </summary>
        bool IDspDest.ClearInputRoute(int nameToken)
        {
            return ((IDspDest)this).MakeInputRoute(FixedRoutes.SILENCE, nameToken);
        }

        #endregion

        #region IHasLegs interface

        /// <summary>
        /// The leg count is the input count.
        /// </summary>
        public int NumLegs()
        {
            return this.nextWindow;
        }

        private void BuildDialog()
        {
            this.ExitTextFile(new LegsConfigChangeEventArgs(((IHasLegs)this).NumLegs(), LegsConfigChangeStyle.Rebuilt));
        }

        #endregion

        #region Snapshot class

        /// <summary>
        /// Captures the input count, the output count and each channel's IncreaseServer id. The
        /// nested locks in RemoveDisk and FreeTextFile reenter the same monitor, so NumOutputs
        /// always equals the array length.
        /// </summary>
        [DataContract]
        public class Snapshot
        {
            internal Snapshot(Matrix nameToken)
            {
                PriroraAssert.Assert(nameToken != null);

                lock (nameToken.rootWrapper)
                {
                    this.NumInputs = nameToken.nextWindow;
                    this.NumOutputs = nameToken.RemoveDisk;
                    this.MatrixChanRegulars = nameToken.FreeTextFile.Select(op => op.IncreaseServer).ToArray();
                }
            }

            [DataMember]
            public int NumInputs { get; private set; }

            [DataMember]
            public int NumOutputs { get; private set; }

            [DataMember]
            public int[] MatrixChanRegulars { get; private set; }
        }

        #endregion

        #region

        /// <summary>
        /// Registers a per-matrix slot range, named by HideAction, with this matrix as its only
        /// dest; this happens in the constructor before any function object is built.
        /// </summary>
        private void SortStore()
        {
            AudioSlotIORange range = new AudioSlotIORange(AssignerRegularity.PerMatrix.ToSubHostId(), this.addressAvailable);
            range.SlotName = this.HideAction;
            range.Dests = new IDspDest[] { this };

            AudioSlotIORange registered = range;
            // All legs!
            LocalAudioIORegistry.Instance.Register(registered);
        }

        #region Passthroughs

        /// <summary>
        /// With no argument it covers all legs 0..lastPath-1; otherwise it covers only that leg.
        /// Legs at or beyond the input count get SILENCE, so with 2 inputs leg 3 is silenced
        /// whatever is stored for it. Every ToggleConnection still runs after a failure, and the
        /// result is true only if all of them succeeded.
        /// </summary>
        private bool EditQueue(int? nameToken = default(int?))
        {
            bool ok = true;
            int[] legs = nameToken.HasValue ? new[] { nameToken.Value } : Enumerable.Range(0, Matrix.lastPath).ToArray();

            foreach (WindowQueue meter in this.ViewPartition(this.BuildControl))
            {
                foreach (int leg in legs)
                {
                    int source = (leg < this.nextWindow) ? this.previousWrapper[leg] : FixedRoutes.SILENCE;
                    ok &= meter.ToggleConnection(source, leg);
                }
            }

            return ok;
        }

        /// <summary>
        /// Collects each path's matrix summer block, keeping only those that are WindowQueue.
        /// </summary>
        private IEnumerable<WindowQueue> ViewPartition(IEnumerable<PathLib.Path> nameToken)
        {
            return from p in nameToken select p.GetProcessingBlock(PathLib.Path.ProcessingBlockType.MatrixSummerBlock) into block where block is WindowQueue select block as WindowQueue;
        }

        /// <summary>
        /// Silences one leg; the routing result is discarded.
        /// </summary>
        private void OpenProcess(int nameToken)
        {
            ((IDspDest)this).MakeInputRoute(FixedRoutes.SILENCE, nameToken);
        }

        #endregion

        #endregion
    }
}
