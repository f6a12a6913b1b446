/*
 * Tracks which sources are soloed onto a bus and programmes the bus summing blocks to match.
 * NavigateProcess and ViewMemory add and remove entries in activeSources, which maps each source
 * to a solo input number that starts null and is filled on demand from OptionsInvoker. The first
 * add and the last removal republish the Clear and BusActive functions and raise outputPosition.
 * Routing and gain updates both turn sources into SoloRouting records through GetSoloRoutings.
 * They then walk the summing blocks of the paths from PublishQueue, or of one given path, to set
 * feed routes or gains.
 */
namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioServer.Common.AudioUtils;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.AudioServer.PathLib;
    using static PRIRORA.AudioServer.PathLib.Path;
    using PRIRORA.AssignerLib;
    using PRIRORA.DisplayUtils;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Derived classes supply the solo paths through PublishQueue and may scale every gain per path
    /// by overriding BuildBuilder; the exclusive flag is fixed at construction.
    /// </summary>
    internal abstract class OptionsEventArgs : ProcessingBlock
    {
        /// <summary>
        /// Clear and BusActive are republished only when solo turns on or off as a whole;
        /// AdditiveSolo is read through RemoveOptions.
        /// </summary>
        private readonly DockingPaneTree clearFunction;
        private readonly MenuItemSerializer additiveSoloFunction;
        private readonly TemplateEventArgs busActiveFunction;
        /// <summary>
        /// When true, OrderPartition refuses a source while any other source is in
        /// requestingSources.
        /// </summary>
        private readonly bool exclusive;
        /// <summary>
        /// sourcesLock guards activeSources and requestsLock guards requestingSources; no method
        /// here holds both at once, since ViewMemory releases sourcesLock before calling
        /// OrderDomain.
        /// </summary>
        private readonly object sourcesLock;
        private readonly object requestsLock;

        #region Fields
        /// <summary>
        /// The value is null until GetSoloInputNum allocates an input number, and stays null if
        /// allocation fails.
        /// </summary>
        private readonly Dictionary<TeltanexHelper, int?> activeSources;
        /// <summary>
        /// Filled by PrintDevice and emptied by OrderDomain, including through ViewMemory; only
        /// OrderPartition reads it.
        /// </summary>
        private readonly HashSet<TeltanexHelper> requestingSources;
        public static readonly PRIRORA.Severity.SeverityTraceSource nameToken = new PRIRORA.Severity.SeverityTraceSource("SoloBus");

        /// <summary>
        /// Shared by all instances and replaced as a whole through ViewAddin; starts as an empty
        /// array.
        /// </summary>
        private static Format[] formats = new Format[0];
        private static readonly object formatsLock = new object();
        #endregion

        /// <summary>
        /// Subscribes to default gain changes, which reapply gains for all active sources on all
        /// paths, and to OptionsInvoker.nextCancel, which calls AllocateBuilder on every active
        /// source.
        /// </summary>
        protected OptionsEventArgs(PRIRORA.NetworkTypes.AssignerRegularity regularity, int index, bool baseFlag, bool exclusive)
            : base(regularity, index, (PRIRORA.NetworkTypes.AutoSection)29, (PRIRORA.NetworkTypes.LedColourType)(byte)7, baseFlag, false)
        {
            this.sourcesLock = new object();
            this.requestsLock = new object();
            this.activeSources = new Dictionary<TeltanexHelper, int?>();
            this.requestingSources = new HashSet<TeltanexHelper>();

            this.exclusive = exclusive;

            // Only the Clear function is stored as an assigner function, with the solo clear
            // colour.
            this.StoreAssignerFunction(this.clearFunction = new DockingPaneTree("Clear", regularity, index, 0, this), ColourConstants.SoloClearColour);
            this.StoreFunction(this.additiveSoloFunction = new MenuItemSerializer("AdditiveSolo", regularity, index, 0));
            this.StoreFunction(this.busActiveFunction = new TemplateEventArgs("BusActive", regularity, index, 0, this));

            Singleton<DefaultFolddownDefaultXyPanner>.Instance.DefaultGainsChanged += this.OnDefaultGainsChanged;
            Singleton<OptionsInvoker>.Instance.nextCancel += this.OnSoloInputsReset;
        }

        protected static Format[] ViewAddin
        {
            get
            {
                return formats;
            }

            set
            {
                lock (formatsLock)
                {
                    formats = value;
                }
            }
        }

        protected abstract IEnumerable<PathFormatter> PublishQueue();

        /// <summary>
        /// Copying the event to a local before invoking keeps a handler removed on another thread
        /// between the check and the call from causing a null reference.
        /// </summary>
        protected static void ClearPath()
        {
            var e = pathPosition;
            e?.Invoke();
        }

        protected void DisconnectProcess()
        {
            var e = outputPosition;
            e?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Gets a value indicating whether any solo source is currently active
        /// </summary>
        public bool GenerateDeployment
        {
            get
            {
                lock (sourcesLock)
                {
                    return activeSources.Count > 0;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether additive solo is enabled
        /// </summary>
        public bool RemoveOptions
        {
            get
            {
                return additiveSoloFunction.CurrentBoolValue.BoolValue;
            }
        }

        /// <summary>
        /// Gets the Function ID of the solo clear function
        /// </summary>
        public PRIRORA.NetworkTypes.FunctionId PublishAddin
        {
            get
            {
                return clearFunction.Id;
            }
        }

        /// <summary>
        /// Gets the BusActive function
        /// </summary>
        public PRIRORA.GenericFunctionLib.BoolGenericFunction ConnectDisk
        {
            get
            {
                return busActiveFunction;
            }
        }

        public static event System.Action pathPosition;

        public event System.EventHandler outputPosition;

        private void OnSoloInputsReset(object sender, System.EventArgs e)
        {
            this.BatchBuildAddin();
        }

        /// <summary>
        /// Passing no source and no path selects every active source and every path from
        /// PublishQueue.
        /// </summary>
        private void OnDefaultGainsChanged(object sender, System.EventArgs e)
        {
            this.PublishPlugin();
        }

        /// <summary>
        /// Returns false whenever additive solo is on, or when the bus is exclusive and a different
        /// source is requesting, compared by reference. Example: exclusive with requesting set {A}
        /// gives true for A and false for B.
        /// </summary>
        public bool OrderPartition(TeltanexHelper source)
        {
            lock (requestsLock)
            {
                return !(RemoveOptions || (exclusive && requestingSources.Any(x => (object)x != source)));
            }
        }

        /// <summary>
        /// A null source means all active sources, snapshotted under the lock so callers can
        /// iterate without it; a given source is returned even if inactive, and GetSoloRoutings
        /// filters it out later.
        /// </summary>
        private TeltanexHelper[] GetSources(TeltanexHelper source)
        {
            TeltanexHelper[] ret;
            if (source == null)
            {
                lock (sourcesLock)
                {
                    ret = activeSources.Keys.ToArray();
                }
            }
            else
            {
                ret = new TeltanexHelper[] { source };
            }

            return ret;
        }

        public static Format[] BatchBuildControl()
        {
            return ViewAddin;
        }

        public virtual void PublishPlugin(TeltanexHelper source = null, PathFormatter soloPath = null)
        {
            this.SetSoloChanInputGains(this.GetSources(source), soloPath);
        }

        /// <summary>
        /// Rebuilds feed routes without zeroing gains, for one or all active sources and on one or
        /// all paths.
        /// </summary>
        public void DisposeClient(TeltanexHelper source = null, PathFormatter soloPath = null)
        {
            this.MakeRoutes(this.GetSources(source), false, soloPath);
        }

        /// <summary>
        /// Keys are snapshotted under the lock so AllocateBuilder runs outside it; a null filter
        /// selects every source.
        /// </summary>
        public void BatchBuildAddin(System.Func<TeltanexHelper, bool> filter = null)
        {
            TeltanexHelper[] sources;

            lock (sourcesLock)
            {
                sources = activeSources.Keys.ToArray();
            }

            foreach (var source in sources)
            {
                if (filter == null || filter(source))
                {
                    source.AllocateBuilder();
                }
            }
        }

        /// <summary>
        /// The HashSet ignores duplicates, so one OrderDomain call undoes any number of PrintDevice
        /// calls for the same source.
        /// </summary>
        public void PrintDevice(TeltanexHelper source)
        {
            lock (requestsLock)
            {
                requestingSources.Add(source);
            }
        }

        public void OrderDomain(TeltanexHelper source)
        {
            lock (requestsLock)
            {
                requestingSources.Remove(source);
            }
        }

        /// <summary>
        /// Called only on the change between no active sources and some, after sourcesLock has been
        /// released.
        /// </summary>
        private void OnSoloActiveChanged()
        {
            this.clearFunction.PublishDisk();
            this.busActiveFunction.PublishDisk();

            this.DisconnectProcess();
        }

        /// <summary>
        /// A duplicate add is traced as an error but still reroutes and regains the source; the
        /// notification fires only when the count goes from 0 to 1.
        /// </summary>
        public void NavigateProcess(TeltanexHelper source)
        {
            bool firstSoloOut = false;

            lock (sourcesLock)
            {
                if (activeSources.ContainsKey(source))
                {
                    nameToken.TraceEvent(TraceEventType.Error, 0, "AddSolo called, but solo source {0} is already active", source);
                }
                else
                {
                    activeSources.Add(source, null);
                    if (activeSources.Count == 1)
                    {
                        firstSoloOut = true;
                    }
                }
            }

            // Routes are made with clearGains true, so each input is zeroed and connected before
            // the next line writes its computed gain; reversing the two would leave the gain at
            // zero.
            this.MakeRoutes(new TeltanexHelper[] { source }, true);
            this.SetSoloChanInputGains(new TeltanexHelper[] { source });

            if (firstSoloOut)
            {
                this.OnSoloActiveChanged();
            }
        }

        /// <summary>
        /// For a source holding an input number, the input is routed to silence with its gain
        /// zeroed on every path, and the number is passed to RemoveMemory. An unknown source skips
        /// that but is still dropped from requestingSources; the notification fires only when the
        /// count reaches zero.
        /// </summary>
        public void ViewMemory(TeltanexHelper source)
        {
            var lastFeedSlot = false;
            int? soloRouting = null;

            lock (sourcesLock)
            {
                if (activeSources.ContainsKey(source))
                {
                    soloRouting = activeSources[source];

                    activeSources.Remove(source);

                    if (activeSources.Count == 0)
                    {
                        lastFeedSlot = true;
                    }
                }
            }

            if (soloRouting != null)
            {
                this.SilenceSoloInput(soloRouting.Value);
                Singleton<OptionsInvoker>.Instance.RemoveMemory(soloRouting.Value);
            }

            this.OrderDomain(source);

            if (lastFeedSlot)
            {
                this.OnSoloActiveChanged();
            }
        }

        public bool ReduceEmulator(TeltanexHelper source)
        {
            bool ret;
            lock (sourcesLock)
            {
                ret = activeSources.ContainsKey(source);
            }

            return ret;
        }

        /// <summary>
        /// Each inserted path gives its bus summer block, null when absent or not an EditorStream,
        /// paired with that path's format component.
        /// </summary>
        protected IEnumerable<Tuple<EditorStream, FormatComponent>> DetachCommand(PathFormatter soloPath)
        {
            return soloPath.InsertPath.Select(p => Tuple.Create(p.GetProcessingBlock(ProcessingBlockType.BusSummerBlock) as EditorStream, p.GetFormatComponent()));
        }

        /// <summary>
        /// Each routing's input number is offset by the block's AttachFile, and the feed slot, or
        /// FixedRoutes.SILENCE when there is none, is connected to it. Example: input number 2 on a
        /// block with AttachFile 8 programmes input 10 if NumInputs exceeds 10. Routings without an
        /// input number are skipped, and inputs out of range are traced.
        /// </summary>
        private void MakeSoloChanInputRoutes(SoloRouting[] routings, bool clearGains, PathFormatter soloPath = null)
        {
            IEnumerable<PathFormatter> stores;
            if (soloPath == null)
            {
                stores = this.PublishQueue();
            }
            else
            {
                IEnumerable<PathFormatter> allStores = new[] { soloPath };
                stores = allStores;
            }

            // Missing blocks are dropped here without a trace, unlike in SetSoloChanInputGains.
            var blocks = stores.SelectMany(this.DetachCommand).Select(tt => tt.Item1);
            var editors = blocks.Where(block => block != null);

            foreach (var path in editors)
            {
                // programme the routing enables and gains for each feed
                foreach (var solo in routings)
                {
                    var soloInputNum = solo.SoloPathInputNum;
                    var feedSlot = solo.FeedSlot;

                    if (soloInputNum != null)
                    {
                        int inputNum = soloInputNum.Value + path.AttachFile;

                        if (this.IsValidInput(path, inputNum))
                        {
                            if (clearGains)
                            {
                                path.ViewEditor(inputNum, 0);
                            }

                            int fs = feedSlot ?? FixedRoutes.SILENCE;
                            path.ToggleConnection(fs, inputNum);

                            if (nameToken.Switch.ShouldTrace(TraceEventType.Verbose))
                            {
                                nameToken.TraceEvent(TraceEventType.Verbose, 0, "MakeSoloChanInputRoutes set feed slot {0} for input {1} of solo PathFormatter {2}", fs, inputNum, soloPath != null ? soloPath.ToString() : "all");
                            }
                        }
                        else
                        {
                            nameToken.TraceEvent(TraceEventType.Error, 0, "Failed to set DSP input route as Solo Input {0} not valid", inputNum);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inactive sources yield null. With allocate set and no number held yet, a number is
        /// requested from OptionsInvoker and stored. A null result leaves the entry null and shows
        /// a status warning, so a later call tries again. The lock can be taken inside
        /// GetSoloRoutings' lock because C# locks are reentrant.
        /// </summary>
        private int? GetSoloInputNum(TeltanexHelper source, bool allocate)
        {
            int? ret = null;

            lock (sourcesLock)
            {
                if (activeSources.ContainsKey(source))
                {
                    ret = activeSources[source];

                    if (allocate && (ret == null))
                    {
                        ret = Singleton<OptionsInvoker>.Instance.RebuildClient();
                        if (ret != null)
                        {
                            activeSources[source] = ret;
                        }
                        else
                        {
                            PRIRORA.StatusBarLib.StatusBar.SendMessage(new PRIRORA.NetworkTypes.WarningMsgEventArgs("Solo failed to route audio - Too many Solos active", PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// QuoteConfig is read for each source outside the lock. Under sourcesLock, only active
        /// sources are kept and their input numbers are resolved, allocating only for sources whose
        /// value is not null. SoloRouting records are then built outside the lock, with each
        /// source's CleanEditor and NavigateMemory results as format component and panner.
        /// </summary>
        private SoloRouting[] GetSoloRoutings(IEnumerable<TeltanexHelper> sources)
        {
            var pre1 = sources.Select(s => Tuple.Create(s, s.QuoteConfig())).ToArray();
            Tuple<TeltanexHelper, int?, int?>[] pre2;

            lock (sourcesLock)
            {
                pre2 = pre1.Select(t => new BuilderConverter<TeltanexHelper, int?>(t.Item1, t.Item2)).Where(IsActive).Select(ResolveInputNum).ToArray();
            }

            return pre2
                .Select(t => new StoreConverter<TeltanexHelper, int?, int?>(t.Item1, t.Item2, t.Item3))
                .Select(s => new SoloRouting(s.curFeedSlot, s.curInputNumber, s.curSolo.CleanEditor, s.curSolo.NavigateMemory()))
                .ToArray();
        }

        private void MakeRoutes(IEnumerable<TeltanexHelper> sources, bool clearGains, PathFormatter soloPath = null)
        {
            var nodes = this.GetSoloRoutings(sources);
            this.MakeSoloChanInputRoutes(nodes, clearGains, soloPath);
        }

        /// <summary>
        /// With no path given, this silences the input on every path from PublishQueue.
        /// </summary>
        private void SilenceSoloInput(int inputNum, PathFormatter soloPath = null)
        {
            SoloRouting routing = new SoloRouting(FixedRoutes.SILENCE, inputNum, null, null);
            this.MakeSoloChanInputRoutes(new[] { routing }, true, soloPath);
        }

        /// <summary>
        /// Changes gains only, never routes. Routings without an input number are skipped. Blocks
        /// that are missing and inputs out of range are traced and skipped, leaving the other
        /// blocks and routings to be processed.
        /// </summary>
        private void SetSoloChanInputGains(IEnumerable<TeltanexHelper> sources, PathFormatter soloPath = null)
        {
            var routings = this.GetSoloRoutings(sources);

            IEnumerable<PathFormatter> createStores;
            if (soloPath == null)
            {
                createStores = this.PublishQueue();
            }
            else
            {
                IEnumerable<PathFormatter> allStores = new[] { soloPath };
                createStores = allStores;
            }

            foreach (var s in createStores)
            {
                var soloSummablocks = this.DetachCommand(s);

                foreach (var sb in soloSummablocks)
                {
                    var sumBlock = sb.Item1;
                    var sbChan = sb.Item2;
                    if (sumBlock == null)
                    {
                        nameToken.TraceEvent(TraceEventType.Error, 0, "SetSoloChanInputGains failed to find summing block for solo chan {0} component {1}", s, sbChan);
                        continue;
                    }

                    foreach (var soloRouting in routings)
                    {
                        int? soloInputNum = soloRouting.SoloPathInputNum;

                        if (soloInputNum != null)
                        {
                            // The leg index is always 0 here, so panners are queried only for
                            // their first leg.
                            double gain = this.GetGain(s, soloRouting.FeedPanner, 0, soloRouting.FeedFormatComponent, sbChan);
                            int inputNum = soloInputNum.Value + sumBlock.AttachFile;

                            if (!this.IsValidInput(sumBlock, inputNum))
                            {
                                nameToken.TraceEvent(TraceEventType.Error, 0, "Failed to set gain as Solo Input {0} not valid", inputNum);
                                continue;
                            }

                            sumBlock.ViewEditor(inputNum, gain);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returning 0 makes GetGain skip every panner lookup and yield 0.
        /// </summary>
        protected virtual double BuildBuilder(PathFormatter soloPath)
        {
            return 1;
        }

        /// <summary>
        /// The BuildBuilder factor is multiplied by the panner gain for the solo component, else by
        /// the default folddown gain from the source component, else from the first mono component.
        /// Example: base 1 with panner gain 0.5 gives 0.5.
        /// </summary>
        private double GetGain(PathFormatter soloPath, IPannerGains panner, int legIndex, FormatComponent sourceComponent, FormatComponent soloComponent)
        {
            double gain = this.BuildBuilder(soloPath);

            if (gain != 0D)
            {
                if (panner != null)
                {
                    gain *= panner.GetPanningGain(soloComponent, legIndex);
                }
                else if (sourceComponent != null)
                {
                    gain *= Singleton<DefaultFolddownDefaultXyPanner>.Instance.GetGain(sourceComponent, soloComponent);
                }
                else
                {
                    gain *= Singleton<DefaultFolddownDefaultXyPanner>.Instance.GetGain(StandardFormats.MonoFormat.FormatComponents.First(), soloComponent);
                }
            }

            if (nameToken.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                nameToken.TraceEvent(TraceEventType.Verbose, 0, "GetGain for {0} onto soloPath {1} component {2} (source leg index {3}), returning {4:F6}", sourceComponent != null ? sourceComponent.ToString() : "Unformatted", soloPath, soloComponent, legIndex, gain);
            }

            return gain;
        }

        /// <summary>
        /// Checks only that inputNum is below NumInputs.
        /// </summary>
        private bool IsValidInput(ControlInvoker block, int inputNum)
        {
            return inputNum < block.NumInputs;
        }

        /// <summary>
        /// Reads activeSources without locking, so it must run under sourcesLock, as it does inside
        /// GetSoloRoutings.
        /// </summary>
        private bool IsActive(BuilderConverter<TeltanexHelper, int?> entry)
        {
            return this.activeSources.ContainsKey(entry.curSolo);
        }

        /// <summary>
        /// An input number is allocated only when the entry's feed slot is set; the tuple holds the
        /// source, the input number and the feed slot.
        /// </summary>
        private Tuple<TeltanexHelper, int?, int?> ResolveInputNum(BuilderConverter<TeltanexHelper, int?> entry)
        {
            return Tuple.Create(entry.curSolo, this.GetSoloInputNum(entry.curSolo, entry.curFeedSlot != null), entry.curFeedSlot);
        }

        /// <summary>
        /// A null SoloPathInputNum makes both the route and gain passes skip the record; a null
        /// FeedSlot routes the input to silence.
        /// </summary>
        private class SoloRouting
        {
            public SoloRouting(int? feedSlot, int? soloPathInputNum, FormatComponent feedFormatComponent, IPannerGains feedPanner)
            {
                this.FeedSlot = feedSlot;
                this.SoloPathInputNum = soloPathInputNum;
                this.FeedFormatComponent = feedFormatComponent;
                this.FeedPanner = feedPanner;
            }

            public int? FeedSlot { get; private set; }

            public int? SoloPathInputNum { get; private set; }

            public FormatComponent FeedFormatComponent { get; private set; }

            public IPannerGains FeedPanner { get; private set; }
        }
    }
}
