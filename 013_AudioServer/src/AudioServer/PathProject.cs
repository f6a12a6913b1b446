using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace AudioServer
{
    /// <summary>
    /// AFV FFT overlay measurement point selector.
    /// </summary>
    internal class ProjectAttribute : PRIRORA.GenericFunctionLib.EnumGenericFunction<PRIRORA.NetworkTypes.FftOverlaySectionFeedPoint>
    {
        /// <summary>
        /// Creates a new AFV FFT overlay measurement point selector.
        /// </summary>
        public ProjectAttribute(
            string id,
            AssignerRegularity regularity,
            int parentFunctionId,
            int memberId,
            SymbolQueue owner,
            AutoSection section)
            : base(value, null, false)
        {
            this.owner = owner;
            SetFunctions(
                new EnumGenericAssignerFunction<FftOverlaySectionFeedPoint>(
                    id,
                    regularity,
                    parentFunctionId,
                    memberId,
                    PRIRORA.DisplayUtils.StandardLegends.InLegends,
                    this,
                    DisplayAs.Enum),
                new SnapshotStorageGenericStorage(this, section),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        private static readonly EnumValueEventArgs<FftOverlaySectionFeedPoint> value =
            new EnumValueEventArgs<FftOverlaySectionFeedPoint>(
                FftOverlaySectionFeedPoint.Pre);

        /// <summary>
        /// The nicknames of the functions
        /// </summary>
        public static readonly Dictionary<FftOverlaySectionFeedPoint, string[]> variable =
            new Dictionary<FftOverlaySectionFeedPoint, string[]>
            {
                {
                    FftOverlaySectionFeedPoint.Pre,
                    new[]
                    {
                        "Pre",
                        "Pre"
                    }
                },
                {
                    FftOverlaySectionFeedPoint.Post,
                    new[]
                    {
                        "Post",
                        "Post"
                    }
                }
            };

        private readonly SymbolQueue owner;

        /// <summary>
        /// Default value, pre, for this enum.
        /// </summary>
        private const FftOverlaySectionFeedPoint defaultValue =
            FftOverlaySectionFeedPoint.Pre;

        /// <inheritdoc cref="GenericFunction.UpdateHardware"/>
        protected override void UpdateHardware()
        {
            owner.NavigateConnection();
        }
    }

    /// <summary>
    /// AFV FFT overlay meter graph.
    /// </summary>
    internal class TextFileDictionary : ControlConverter
    {
        /// <summary>
        /// Creates a new AFV FFT overlay meter graph.
        /// </summary>
        public TextFileDictionary(
            string id,
            AssignerRegularity regularity,
            int parentFunctionId,
            int memberId,
            ProcessingBlock parent,
            ProcessingBlockGroupingAwareFunction groupingAwareFunction,
            int positionWithinGrouping = 0,
            DisplayAs valueDisplayAs = DisplayAs.MeterGraph)
            : base(id, regularity, parentFunctionId, memberId, parent, groupingAwareFunction,
                positionWithinGrouping, valueDisplayAs)
        {
        }

        /** <inheritdoc/> **/
        protected override IGraphableProcessBlock ExtractTreeNode(
            ProcessingBlock id)
        {
            // The graph always comes from the centre section's shared block, whatever block is
            // passed in.
            return CentreSection.EarlyAccess.BatchBuildComponent.CopyToolbar;
        }
    }

    /// <summary>
    /// AFV FFT overlay offset.
    /// </summary>
    internal class CommandSettings : RealGenericFunction
    {
        /// <summary>
        /// The nicknames of the function
        /// </summary>
        private static readonly string[] FftOverlayNames = {"Offs", "Offset"};

        private readonly SymbolQueue owner;

        /// <summary>
        /// Creates a new AFV FFT overlay offset.
        /// </summary>
        public CommandSettings(
            string id,
            AssignerRegularity regularity,
            int parentFunctionId,
            int memberId,
            SymbolQueue owner,
            FftOverlayControllerType controllerType,
            AutoSection section = AutoSection.Uninitialised)
            : base(zero, -45d, 45d, double.NaN, double.NaN, false)
        {
            SetFunctions(
                new KnobGenericAssignerFunction(
                    id,
                    regularity,
                    parentFunctionId,
                    memberId,
                    DisplayAs.FaderWithTopSwitch,
                    FftOverlayNames,
                    this,
                    false,
                    ScaleType.Log,
                    Double.NaN,
                    Double.NaN,
                    1,
                    DisplayUnits.DB),
                controllerType == FftOverlayControllerType.Monitoring
                    ? (GenericStorage) new ShowfileStorageGenericStorage(
                        this,
                        GenericStorageProjectItemType.RealGenericFunction)
                    : new SnapshotStorageGenericStorage(this, section),
                new LinkToMasterSlaveGenericGrouping(this));
            this.owner = owner;
        }


        /// <summary>
        /// Default value.
        /// </summary>
        private static readonly RealValueEventArgs zero = new RealValueEventArgs(0);

        /// <inheritdoc cref="GenericFunction.UpdateHardware"/>
        protected override void UpdateHardware()
        {
            owner.PublishProject();
        }
    }

    /// <summary>
    /// AFV FFT overlay processing block.
    /// </summary>
    internal class ReferenceSet : ProcessingBlock, DialogConverter, SymbolQueue
    {
        /// <summary>
        /// Max number of grouped AFVs for a valid FFT overlay.
        /// </summary>
        private const int maxSlaves = 2;

        /// <summary>
        /// Indicates whether this is a valid metering subject.
        /// </summary>
        private bool isValid;

        /// <summary>
        /// The route registered for the FFT overlay point of this AFV.
        /// </summary>
        private int route;

        private readonly MemoryFactory processingBlocks;

        /// <summary>
        /// The FFT overlay feed point.
        /// </summary>
        private readonly GroupScope feedPointFunction;

        /// <summary>
        /// The FFT overlay offset.
        /// </summary>
        private readonly CommandSettings offsetFunction;

        /// <summary>
        /// The FFT overlay meter graph.
        /// </summary>
        private readonly TextFileDictionary meterGraphFunction;

        /// <summary>
        /// The read-only function for the meter id.
        /// </summary>
        private readonly PRIRORA.AssignerLib.ReadonlyIntAssignerFunction idFunction;

        /// <summary>
        /// The id of this metering subject. This should be the same for all grouped metering subjects.
        /// </summary>
        private int meterId;


        /// <summary>
        /// The type of metering to be performed by the AFV.
        /// </summary>
        private readonly FftOverlayControllerType type;

        /// <summary>
        /// The function selecting the FFT overlay.
        /// </summary>
        private readonly EditorSet selectFunction;


        /// <summary>
        /// Creates a new AFV FFT overlay processing block.
        /// </summary>
        public ReferenceSet(
            AssignerRegularity regularity,
            int id,
            AutoSection section,
            MemoryFactory masterToSlaveAware)
            : base(regularity, id, section, LedColourType.Cyan, false, false)
        {
            // Starts as silent and invalid with meter id 0 until group membership is known.
            route = FixedRoutes.SILENCE;
            isValid = false;
            Id = 0;
            type = FftOverlayControllerType.Monitoring;
            // The offset's storage choice depends on Type, so type must be assigned before this
            // line.
            StoreFunction(offsetFunction = new CommandSettings(
                    "FFTOverlayOffset",
                    regularity, id, 0, this, Type));
            StoreFunction(feedPointFunction = new GroupScope(
                    "FFTOverlayFeedPoint",
                    regularity, id, 0, this));
            // Only master blocks get the contenders set, and slaves pass null.
            StoreFunction(selectFunction = new EditorSet(
                    "FFTOverlaySelect",
                    regularity, id, 0,
                    AssignerRegularityHelper.IsMasterRegularity(Regularity)
                        ? CentreSection.EarlyAccess.BatchBuildComponent.FftOverlayContendersSet
                        : null,
                    this));
            // The group-aware function must exist before the meter graph, because the graph is
            // given m_groupingAwareFunction.
            AddGroupAwareFunction();
            StoreAssignerFunction(meterGraphFunction = new TextFileDictionary(
                "FFTOverlayMeterGraph",
                regularity,
                id,
                0,
                this,
                m_groupingAwareFunction,
                0,
                DisplayAs.MeterGraph));
            CreateFeedPointSwitches();
            // The master listens for in-use changes and slaves listen for pre and post route
            // changes, so each role refreshes on the events that affect its routes.
            processingBlocks = masterToSlaveAware;
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                CentreSection.EarlyAccess.BatchBuildComponent.AttachDrive(this);
                processingBlocks.InUseChanged += OnInUseChanged;
            }
            else if (AssignerRegularityHelper.IsSlaveRegularity(Regularity))
            {
                CentreSection.EarlyAccess.BatchBuildComponent.ViewControl(this);
                processingBlocks.idDisposed += OnPreRouteChanged;
                processingBlocks.pathID += OnPostRouteChanged;
            }

            StoreAssignerFunction(idFunction = new ReadonlyIntAssignerFunction(
                    "FFTOverlayId",
                    regularity,
                    id,
                    0,
                    Id,
                    default(LedColourType)));
            // Subscribed last, after every function it touches has been created.
            m_groupingAwareFunction.SlaveGroupsChangedEvent += OnSlaveGroupsChanged;
        }

        private void OnPostRouteChanged(
            MemoryFactory _,
            PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType sender,
            int c)
        {
            RefreshIfAffected(sender, false);
        }

        private void OnPreRouteChanged(
            MemoryFactory _,
            PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType sender,
            int i)
        {
            RefreshIfAffected(sender, true);
        }

        private void RefreshIfAffected(PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType context, bool isPreChange)
        {
            // Route changes are ignored unless this overlay is selected.
            if (!SelectIntercancellingFunction.CurrentBoolValue.BoolValue)
            {
                return;
            }

            GetFeedPoint(out PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType contextType, out bool isPre);
            // The refresh runs only when the changed block and its pre/post side match this AFV's
            // own feed point.
            if (context == contextType &&
                isPreChange == isPre)
            {
                RefreshFft();
            }
        }

        private void OnSlaveGroupsChanged(
            object _,
            EventArgs __)
        {
            var slaves = m_groupingAwareFunction.GetSlaveBlocks().OfType<ReferenceSet>().ToArray();
            // The group is valid with one or two grouped AFVs, and both the master and every slave
            // get the same validity and meter id.
            isValid = slaves.Length == 1 || slaves.Length == maxSlaves;
            UpdateValidity();
            idFunction.SendValue(Id);
            foreach (var slave in slaves)
            {
                slave.isValid = isValid;
                slave.UpdateValidity();
                slave.Id = Id;
                slave.idFunction.SendValue(Id);
            }
        }

        private void UpdateValidity()
        {
            SelectIntercancellingFunction.PrintConfig(isValid);
            feedPointFunction.GenericAssignerFunction.SetValidity(isValid);
            offsetFunction.GenericAssignerFunction.SetValidity(isValid);
            meterGraphFunction.SetValidity(isValid);
        }

        /// <summary>
        /// The id of this metering subject. This should be the same for all grouped metering subjects.
        /// </summary>
        public int Id
        {
            get => meterId;
            set => meterId = value;
        }

        /// <summary>
        /// The type of metering to be performed by the AFV.
        /// </summary>
        public FftOverlayControllerType Type => type;

        /// <summary>
        /// The function selecting the FFT overlay.
        /// </summary>
        public EditorSet SelectIntercancellingFunction => selectFunction;

        /// <summary>
        /// Gets the FFT overlay offset as a gain.
        /// </summary>
        public float ConnectTextFile()
        {
            // The offset is stored in dB within -45 to 45 and converted to gain, so 0 dB gives
            // 1.0.
            return
                (float)
                ProcessingBlockUtils.DBToGain(offsetFunction.CurrentRealValue.RealValue);
        }

        /// <summary>
        /// Gets the routes of the grouped AFVs that should be overlayed.
        /// </summary>
        public void BatchBuildConnection(out int preValue, out int postValue)
        {
            // Only a valid master reports routes. Slaves and invalid groups always report silence
            // for both.
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity) &&
                isValid)
            {
                var slaves = m_groupingAwareFunction.GetSlaveBlocks().OfType<ReferenceSet>().ToArray();
                // The first slave feeds the pre route and the second, present only with exactly
                // two slaves, feeds the post route. Any missing route is silence.
                preValue = slaves.Length > 0 ? slaves[0].route : FixedRoutes.SILENCE;
                postValue = slaves.Length == maxSlaves ? slaves[1].route : FixedRoutes.SILENCE;
            }
            else
            {
                preValue = postValue = FixedRoutes.SILENCE;
            }
        }

        /// <summary>
        /// Fired when the FFT overlay offset changes on the master.
        /// </summary>
        public event EventHandler<RealValueEventArgs> namesMap;

        /// <summary>
        /// Fired when it is necessary to check whether the FFT needs to be enabled
        /// and whether the FFT points need to be assigned.
        /// </summary>
        public event EventHandler dataHandle;

        /// <summary>
        /// Publishes the FFT overlay offset if this is the master.
        /// </summary>
        public void PublishProject()
        {
            // Only the master publishes the offset, and it publishes it as a linear gain, not dB.
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                var args = new RealValueEventArgs(ConnectTextFile());
                namesMap?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Refreshes the FFT overlay.
        /// </summary>
        public void NavigateConnection()
        {
            RefreshFft();
        }

        /// <summary>
        /// Triggers FFT configuration when this is a selected and valid master.
        /// </summary>
        public void AttachLine()
        {
            // Configuration only happens for a master that is both selected and valid. Anything
            // else returns without side effects.
            if (!(AssignerRegularityHelper.IsMasterRegularity(Regularity) &&
                  SelectIntercancellingFunction.CurrentBoolValue.BoolValue &&
                  isValid))
            {
                return;
            }

            CentreSection.TheCentreSection.CleanServer.ReduceRegistry(this);

            RefreshFft();
        }

        private void OnInUseChanged(
            object _,
            EventArgs __)
        {
            RefreshFft();
        }

        /// <summary>
        /// Creates the switches for the FFT overlay feed point.
        /// </summary>
        private void CreateFeedPointSwitches()
        {
            foreach (FftOverlayPathFeedPoint enumValue in
                Enum.GetValues(typeof(FftOverlayPathFeedPoint)))
            {
                if (GroupScope.variable.TryGetValue(enumValue, out var names))
                {
                    new EnumToSwitch<FftOverlayPathFeedPoint>(
                        feedPointFunction.GenericAssignerFunction.Id,
                        $"FFTOverlayFeedPoint{EnumExtensions.ToDescription(enumValue)}",
                        names, enumValue, AssignerFunctionLocation.Compact, null, null, true, false);
                }
            }
        }

        /// <summary>
        /// Updates the routes of the grouped AFVs and fires the <see cref="dataHandle"/>
        /// event on the master.
        /// </summary>
        private void RefreshFft()
        {
            // The master updates each slave's route before firing dataHandle, so handlers read
            // fresh routes through BatchBuildConnection.
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                // master
                foreach (var slave in m_groupingAwareFunction.GetSlaveBlocks().OfType<ReferenceSet>())
                {
                    slave.UpdateRoute();
                }

                dataHandle?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // A slave updates its own route, then raises dataHandle on its master, since only
                // the master's subscribers act on the overlay.
                UpdateRoute();
                ReferenceSet master;
                if ((master =
                    m_groupingAwareFunction.GetMasterBlocks().OfType<ReferenceSet>().FirstOrDefault()) !=
                    null)
                {
                    master.dataHandle?.Invoke(master, EventArgs.Empty);
                }
            }
        }

        private void GetFeedPoint(out PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType fftPoint, out bool isPre)
        {
            var point = feedPointFunction.CurrentEnumValue.EnumValue;
            // The PreParam and PreReferenceVChain feed points measure the AFVPre block, and the
            // others measure AFVPost. isPre separately picks which register call on that block
            // supplies the route.
            fftPoint = point == FftOverlayPathFeedPoint.PreParam ||
                       point == FftOverlayPathFeedPoint.PreReferenceVChain
                ? PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType.AFVPre
                : PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType.AFVPost;
            isPre = point == FftOverlayPathFeedPoint.PreParam ||
                    point == FftOverlayPathFeedPoint.PostParam;
        }

        private void UpdateRoute()
        {
            GetFeedPoint(out PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType contextType, out bool isPre);
            XmlFileEventArgs block =
                processingBlocks.GetProcessingBlock(contextType) as XmlFileEventArgs;
            // If the path has no block of the matching type, route keeps its previous value, which
            // is silence from construction onward.
            if (block != null)
            {
                if (isPre)
                {
                    block.UnregisterReference(out route, 0);
                }
                else
                {
                    block.RegisterContext(out route, 0);
                }
            }
        }
    }

    /// <summary>
    /// AFV Fader Glide.
    /// </summary>
    internal class PathContext : AssignerControl
    {
        /// <summary>
        /// Interval between the steps of the AFV Fader Glide.
        /// </summary>
        private const int stepInterval = 20; // ms

        private static readonly PRIRORA.Severity.SeverityTraceSource trace =
            new PRIRORA.Severity.SeverityTraceSource("AfvFaderControl");

        private readonly object sync = new object();

        /// <summary>
        /// The last prepare arguments received.
        /// </summary>
        private RealPrepareEventArgs prepareArgs;

        /// <summary>
        /// The value at the end of the AFV Fader Glide (null if no AFV Fader Glide is in progress).
        /// </summary>
        private double? glideTarget;

        /// <summary>
        /// The value currently being sent by the AFV Fader Glide.
        /// </summary>
        private double? sentValue;

        /// <summary>
        /// The gain at the end of the AFV Fader Glide.
        /// </summary>
        private double targetGain;

        /// <summary>
        /// The gain at the start of the AFV Fader Glide.
        /// </summary>
        private double startGain;

        /// <summary>
        /// The current step within the AFV Fader Glide.
        /// </summary>
        private int step;

        /// <summary>
        /// The number of steps of the AFV Fader Glide.
        /// </summary>
        private int stepCount;

        /// <summary>
        /// The number of steps to wait before the AFV Fader Glide starts.
        /// </summary>
        private int delaySteps;

        /// <summary>
        /// The current value of the AFV fader.
        /// </summary>
        private double? faderValue;

        /// <summary>
        /// Whether the AFV fader is touched.
        /// </summary>
        private bool isTouched;

        /// <summary>
        /// One shared background thread serves every glide instance, and it is started once when
        /// the type is first used.
        /// </summary>
        static PathContext()
        {
            var loadingThread = new Thread(GlideThread)
            {
                IsBackground = true,
                Name = "AFV Fader Glide Thread"
            };
            ThreadManager.Add(loadingThread);
            loadingThread.Start();
        }

        private static readonly HashSet<PathContext>
            activeGlides = new HashSet<PathContext>();

        private static readonly object activeGlidesLock = new object();
        private static readonly AutoResetEvent glidesAdded = new AutoResetEvent(false);

        /// <summary>
        /// Creates an AFV Fader Glide.
        /// </summary>
        public PathContext(
            string id,
            AssignerRegularity regularity,
            int parentFunctionId,
            int memberId = 0)
            : base(id, regularity, parentFunctionId, memberId)
        {
        }

        /// <summary>
        /// Returns true if an AFV Fader Glide is in progress, false if not.
        /// </summary>
        private bool IsGliding
        {
            get
            {
                lock (sync)
                {
                    return glideTarget != null;
                }
            }
        }

        /// <summary>
        /// Whether the AFV fader is touched; touching it stops the AFV Fader Glide.
        /// </summary>
        public bool SplitCommand
        {
            get => isTouched;
            private set
            {
                if (value == isTouched)
                {
                    return;
                }

                isTouched = value;

                // Only a new touch stops the glide. Releasing the fader does not resume it.
                if (value) // Starting.
                {
                    ResetGlide();
                }
            }
        }

        /// <inheritdoc/>
        public override void Display(ValueEventArgs e)
        {
            if (e is RealValueEventArgs realValue)
            {
                faderValue = realValue.RealValue;
            }
            else
            {
                PriroraAssert.Assert(false);
            }
        }

        /// <inheritdoc/>
        public override void Prepare(PrepareEventArgs e)
        {
            var realArgs = e as RealPrepareEventArgs;
            prepareArgs = realArgs;
            // Non-real or null prepare arguments count as untouched.
            SplitCommand = realArgs?.IsTouched == true;
        }

        /// <inheritdoc/>
        protected override void ProcessDisconnection()
        {
            base.ProcessDisconnection();

            lock (sync)
            {
                ResetGlide();
                prepareArgs = null;
                SplitCommand = false;
                faderValue = null;
            }
        }

        /// <summary>
        /// Starts an AFV Fader Glide from the current fader value to the given value.
        /// </summary>
        /// <param name="value">The value to glide to.</param>
        /// <param name="delay">The delay before the glide starts, in milliseconds.</param>
        /// <param name="duration">The duration of the glide, in milliseconds.</param>
        internal void CheckNode(double value, int delay, int duration)
        {
            lock (sync)
            {
                ResetGlide();

                // Without prepare arguments or a known fader value, no glide is set up because
                // ResetGlide cleared glideTarget. Schedule still adds this instance, and the glide
                // thread drops it after one step.
                if (prepareArgs != null &&
                    faderValue != null)
                {
                    glideTarget = value;

                    var start = RangeLimitHelper.RangeLimit(
                        faderValue.Value, prepareArgs.ScaledMin, prepareArgs.ScaledMax);
                    var destination = RangeLimitHelper.RangeLimit(
                        glideTarget.Value, prepareArgs.ScaledMin, prepareArgs.ScaledMax);

                    // dB to linear gain, 10^(dB/20). For example -6 dB gives about 0.501, and 0 dB
                    // gives 1. Both ends are first clamped to the prepared scaled range.
                    startGain = Math.Pow(10, start / 20);
                    targetGain = Math.Pow(10, destination / 20);

                    // Integer division truncates. A duration of 1000 ms gives 50 steps, while a
                    // duration or delay under 20 ms gives 0, so the glide jumps straight to its
                    // target on the first tick after any delay.
                    stepCount = duration / stepInterval;
                    step = 0;
                    delaySteps = delay / stepInterval;
                }
            }

            Schedule();
        }

        /// <summary>
        /// Gets the AFV fader's value - either the destination of an AFV Fader Glide in progress,
        /// the value being sent by the AFV Fader Glide or the current value of the AFV Fader.
        /// </summary>
        internal double? FormatSolution()
        {
            lock (sync)
            {
                // A glide in progress reports its destination, not the intermediate position, so
                // callers see where the fader will end up.
                if (IsGliding)
                {
                    return glideTarget.Value;
                }

                if (sentValue != null)
                {
                    return sentValue.Value;
                }

                return faderValue;
            }
        }

        /// <summary>
        /// If inside an AFV Fader Glide, calculates the next position within the AFV Fader Glide
        /// and sends it as a <see cref="RealValueEventArgs"/>.
        /// </summary>
        private void StepGlide()
        {
            double? value = null;
            RealPrepareEventArgs realArgs;

            lock (sync)
            {
                if (IsGliding)
                {
                    // The delay is counted in whole ticks and is spent before any step is taken,
                    // so a glide with delaySteps 3 sends nothing for about 60 ms.
                    if (delaySteps > 0)
                    {
                        delaySteps--;
                    }
                    else if (step >= stepCount)
                    {
                        // Glide complete.
                        value = glideTarget;
                        glideTarget = null;
                    }
                    else
                    {
                        // Quarter-cosine ramp in the gain domain: timePos runs from 0 to just
                        // under pi/2 over stepCount steps. With stepCount 10 and step 5, timePos
                        // is pi/4, giving an increment of about 0.707 when rising and about 0.293
                        // when falling.
                        var timePos = Math.PI * step / (2d * stepCount);
                        var cos = Math.Cos(timePos);
                        // Fade in or fade out.
                        var increment =
                            targetGain > startGain ? Math.Sin(timePos) : 1 - cos;

                        // Interpolates linear gain rather than dB, then converts back. From 0 dB
                        // (gain 1) to -20 dB (gain 0.1) at increment 0.5, the gain is 0.55, about
                        // -5.2 dB.
                        var newGain = startGain + (targetGain - startGain) * increment;
                        value = 20 * Math.Log10(newGain);
                        step++;
                    }
                }

                // sentValue is set under the lock, so FormatSolution reports the value being sent
                // while the send happens outside the lock. It is cleared again after the send.
                sentValue = value;
            }

            // prepareArgs is read into a local once so that a concurrent Prepare or
            // ProcessDisconnection cannot change it between the check and the send.
            realArgs = prepareArgs;
            if (value != null
                && realArgs?.InputValid == InputValidity.Settled)
            {
                Send(new RealValueEventArgs(value.Value));
            }

            lock (sync)
            {
                sentValue = null;
            }
        }

        /// <summary>
        /// Stops an AFV Fader Glide in progress.
        /// </summary>
        private void ResetGlide()
        {
            lock (sync)
            {
                if (IsGliding)
                {
                    glideTarget = null;
                    step = 0;
                    stepCount = 0;
                    delaySteps = 0;
                    startGain = 0;
                    targetGain = 0;
                }
            }
        }

        /// <summary>
        /// Processes the AFV Fader Glide in the next cycle.
        /// </summary>
        private void Schedule()
        {
            lock (activeGlidesLock)
            {
                activeGlides.Add(this);
            }

            glidesAdded.Set();
        }

        /// <summary>
        /// Steps all AFV Fader Glides in progress and drops those that have finished.
        /// </summary>
        private static void GlideThread()
        {
            ThreadManager.Add((string) null);

            // Each pass snapshots the active set under its lock, then steps each fader outside
            // that lock, so Schedule can add glides meanwhile without deadlock.
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                try
                {
                    PathContext[] faderParams;
                    lock (activeGlidesLock)
                    {
                        faderParams = activeGlides.ToArray();
                    }

                    foreach (var faderParam in faderParams)
                    {
                        faderParam.StepGlide();

                        lock (activeGlidesLock)
                        {
                            if (!faderParam.IsGliding)
                            {
                                activeGlides.Remove(faderParam);
                            }
                        }
                    }

                    // Suspend until there are faders to process
                    if (faderParams.Length == 0)
                    {
                        // Because this is an auto-reset event, a Set raised while the thread is
                        // busy stays latched and wakes the next wait straight away, so no glide is
                        // missed.
                        glidesAdded.WaitOne();
                    }
                    else
                    {
                        Thread.Sleep(stepInterval);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are rethrown only when the process is set to terminate on
                    // unhandled exceptions. Otherwise they are logged and the loop carries on.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }

                    trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Unhandled exception on AFV Fader Glide thread: {0}",
                        e);
                }
            }
        }
    }

    /// <summary>
    /// AFV ambisonics component ordering selector.
    /// </summary>
    internal class DeviceInvoker : PRIRORA.GenericFunctionLib.EnumGenericFunction<PRIRORA.NetworkTypes.AmbisonicsComponentOrdering>
    {
        /// <summary>
        /// Creates a new AFV ambisonics component ordering selector.
        /// </summary>
        public DeviceInvoker(
            string id,
            AssignerRegularity regularity,
            int parentFunctionId,
            int memberId,
            SymbolSettings owner,
            AutoSection section)
            : base(firstCancel, null, false)
        {
            this.owner = owner;
            SetFunctions(
                new EnumGenericAssignerFunction<AmbisonicsComponentOrdering>(
                    id,
                    regularity,
                    parentFunctionId,
                    memberId,
                    queryCount,
                    this,
                    DisplayAs.Enum),
                new SnapshotStorageGenericStorage(this, section),
                new LinkToMasterSlaveGenericGrouping(this));
        }


        /// <summary>
        /// The nicknames of the function.
        /// </summary>
        internal static readonly string[] queryCount =
            {"Ord", "In Order", "Input Order"};

        /// <summary>
        /// Default value for this function.
        /// </summary>
        public static readonly EnumValueEventArgs<AmbisonicsComponentOrdering>
            firstCancel = new EnumValueEventArgs<AmbisonicsComponentOrdering>(
                AmbisonicsComponentOrdering.ChannelInOrder);

        private readonly SymbolSettings owner;

        /// <inheritdoc cref="GenericFunction.UpdateHardware"/>
        protected override void UpdateHardware()
        {
            owner.AddPage();
        }
    }

    /// <summary>
    /// AFV distance.
    /// </summary>
    internal class PartitionContext : PRIRORA.GenericFunctionLib.RealGenericFunction
    {
        /// <summary>
        /// The nicknames of the function.
        /// </summary>
        private static readonly string[] names =
            {"Dist", "Distance"};

        /// <summary>
        /// Default value.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue =
            new RealValueEventArgs(2);

        private readonly DiskFactory owner;

        /// <summary>
        /// Creates a new AFV distance.
        /// </summary>
        public PartitionContext(
            string id,
            AssignerRegularity regularity,
            int parentFunctionId,
            int memberId,
            DiskFactory owner)
            : base(defaultValue, 0.5, 3, double.NaN, double.NaN, false)
        {
            this.owner = owner;
            SetFunctions(
                new KnobGenericAssignerFunction(
                    id,
                    regularity,
                    parentFunctionId,
                    memberId,
                    DisplayAs.Knob,
                    names,
                    this,
                    false,
                    ScaleType.Log,
                    Double.NaN,
                    Double.NaN,
                    1,
                    DisplayUnits.DB),
                new OffsetRealSnapshotStorageGenericStorage(this, this.owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <inheritdoc cref="GenericFunction.UpdateHardware"/>
        protected override void UpdateHardware()
        {
            owner.CloneMenuItem();
        }
    }
}
