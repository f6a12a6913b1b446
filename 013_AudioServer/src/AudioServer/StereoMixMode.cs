/*
 * Defines a set of console processing functions and a two-channel phase-scope block for the audio
 * server. Each function class picks its assigner, storage and grouping helpers once in its
 * constructor through SetFunctions. Each one overrides UpdateHardware, which the base Value setter
 * calls, and there it calls a method on the owner object passed in at construction.
 * BuilderConverter also caches a display value and an input validity, and pushes them to its
 * assigner only while its alternate action is on. ComponentProvider creates one function per input
 * plus a graph function and relabels them from the current audio format. It allocates and frees
 * its DSP process under a shared lock, and writes the zoom only while a process is allocated.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AudioEngineLib;

namespace AudioServer
{
    /// <summary>
    /// Enum function whose default is _5_1Surround. Its value is saved with the showfile but never
    /// grouped, and every hardware update ends in ReduceImage on the table given to the
    /// constructor.
    /// </summary>
    internal class MenuType : EnumGenericFunction<StereoMonitoringLegChoice>
    {
        /// <summary>
        /// Owner table notified on each hardware update; it is used without a null check in
        /// UpdateHardware.
        /// </summary>
        private readonly OutlineTable captionMap;

        public MenuType(String activeSession, AssignerRegularity parentLock, int optionsCache, int managerCollection, OutlineTable valuesPosition) :
            base(previousPropStore, null, false)
        {
            captionMap = valuesPosition;
            SetFunctions(new EnumGenericAssignerFunction<StereoMonitoringLegChoice>(activeSession, parentLock, optionsCache, managerCollection,
                lastColor, this, DisplayAs.SideGain7),
            new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.MonitorReturnPanMode),
            new NoGenericGrouping(this));
        }

        /// <summary>
        /// Static fields are initialised before any instance constructor runs, so the constructor's
        /// base call gets this default even though it is declared below it.
        /// </summary>
        private static readonly EnumValueEventArgs<StereoMonitoringLegChoice> previousPropStore = new EnumValueEventArgs<StereoMonitoringLegChoice>(StereoMonitoringLegChoice._5_1Surround);

        /// <summary>
        /// assigner legends
        /// </summary>
        private static readonly string[] lastColor = { "MFm", "Mono From" };

        ///<summary> Update the DSP from this function</summary>
        ///<remarks>Called from base function Value setter</remarks>
        protected override void UpdateHardware()
        {
            captionMap.ReduceImage();
        }
    }

    /// <summary>
    /// includes Assigner functionality
    /// </summary>
    internal class BuilderConverter : BoolGenericFunction
    {
        private readonly OutlineTable captionMap;
        /// <summary>
        /// Last display value received by DetachResource; it is shown on the assigner only while
        /// AlternateAction is true.
        /// </summary>
        private bool displayValue;
        /// <summary>
        /// Validity cached alongside displayValue; it stays NoUserInteraction until DetachResource
        /// is first called.
        /// </summary>
        private InputValidity inputValidity = InputValidity.NoUserInteraction;


        public BuilderConverter(String activeSession, AssignerRegularity parentLock, int optionsCache, int managerCollection, OutlineTable valuesPosition) :
            base(outputLength, false)
        {
            // A null table fails here, because UpdateHardware and PublishWindow dereference
            // captionMap without checks.
            PRIRORA.UtilsLib.PriroraAssert.Assert(valuesPosition != null);

            SetFunctions(new OutlineLoader(activeSession, parentLock, optionsCache, managerCollection, lastColor, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
            captionMap = valuesPosition;
        }

        ///<summary>
        /// The normal tempest startup value for this Function
        ///</summary>
        private static readonly BoolValueEventArgs outputLength = BoolValueEventArgs.False;

        ///<summary> assigner legends</summary>
        private static readonly string[] lastColor = { "PFL", "PFL To Main" };

        /// <summary>
        /// Alternate action when pressed
        /// </summary>
        public bool AlternateAction { get; private set; }

        ///<summary> Update the DSP from this function</summary>
        ///<remarks>Called from base function Value setter</remarks>
        protected override void UpdateHardware()
        {
            captionMap.ExtractOptions();
        }

        internal void PublishWindow(SwitchValueEventArgs pathTables)
        {
            // Switch events go straight to the table; nothing is stored in this function.
            captionMap.RegisterAspect(pathTables);
        }

        public void UnregisterMethod(bool processList)
        {
            // Repeated calls with the same flag do nothing, so the assigner is refreshed only on a
            // real change.
            if (processList != AlternateAction)
            {
                AlternateAction = processList;
                // Turning the alternate action on while the value is true resets the value to
                // false first; turning it off leaves the value as it is.
                if (AlternateAction && CurrentBoolValue.BoolValue)
                    SetValue(BoolValueEventArgs.False);
                ExitPackage();
            }
        }

        public void DetachResource(bool positionX, InputValidity newA)
        {
            // Values are always cached, but they are pushed only while AlternateAction is on.
            // Example: DetachResource(true, v) while off only stores both; a later
            // UnregisterMethod(true) then forces a display of true with validity v.
            displayValue = positionX;
            inputValidity = newA;
            if (AlternateAction)
                ExitPackage();
        }

        /// <summary>
        /// Update assigner
        /// </summary>
        private void ExitPackage()
        {
            // With AlternateAction off, ForceDisplay gets null and validity goes back to
            // NoUserInteraction, so the cached values have no effect on the assigner.
            GenericAssignerFunction.ForceDisplay(AlternateAction ? BoolValueEventArgs.GetBoolValueEventArgs(displayValue) : null);
            GenericAssignerFunction.SetInputValidity(AlternateAction ? inputValidity : InputValidity.NoUserInteraction, true);
        }
    }

    /// <summary>
    /// Real level function shown in decibels with dBu units. Unlike the other real functions here,
    /// its default comes from the caller instead of a static field.
    /// </summary>
    internal class FunctionSite : RealGenericFunction
    {
        private readonly ClientFactory pathDisposed;
        /// <summary>
        /// Initializes the function with constructor data.
        /// </summary>
        public FunctionSite(String activeSession, AssignerRegularity parentLock, int optionsCache, int managerCollection, RealValueEventArgs valuesPosition, ClientFactory firstPath) :
            base(valuesPosition, -10000, +10, -85, double.NaN, false)
        {
            SetFunctions(new KnobGenericAssignerFunction(activeSession, parentLock, optionsCache, managerCollection, DisplayAs.Decibels, PRIRORA.DisplayUtils.StandardLegends.LevelLegends,
                this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.Dbu, KnobGenericAssignerFunction.LinkBehaviour.Default, false, false),
                new OffsetRealSnapshotStorageGenericStorage(this, firstPath.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
            // Stored after SetFunctions, but the storage helper has already read
            // firstPath.AutoSection, so a null firstPath fails during construction.
            pathDisposed = firstPath;
        }

        ///<summary> Update the DSP from this function</summary>
        ///<remarks>Called from base function Value setter</remarks>
        protected override void UpdateHardware()
        {
            pathDisposed.DeployMenuItem();
        }
    }

    internal sealed class ComponentProvider : FileScope
    {
        private const string BlockName = "LissajousPhaseScope";

        private readonly EditorList managerToken;

        /// <summary>
        /// Initializes the block with constructor data.
        /// </summary>
        public ComponentProvider(AssignerRegularity activeSession, int parentLock, AutoSection optionsCache) :
            base(activeSession, parentLock, optionsCache, BlockName)
        {
            // NumInputs is overridden below as 2, so this creates two StreamLayout functions, and
            // SearchTemplate index i matches input i.
            for (int i = 0; i < NumInputs; ++i)
            {
                var state = new StreamLayout("LissajousPhaseScopePhaseInvert", activeSession, parentLock, i, i, this);
                SearchTemplate.Add(state);
                StoreFunction(state, LedColourType.Menu);
            }

            // Provide graph
            StoreAssignerFunction(managerToken = new EditorList("LissajousPhaseScopeGraph", activeSession, parentLock, 0, this, m_groupingAwareFunction, 0, DisplayAs.Mode4_3), null);

            // Only the master regularity attaches the format handler and sets labels; other
            // regularities never call UpdateOutline.
            if (AssignerRegularityHelper.IsMasterRegularity(activeSession))
                CallWhenFormatInfoReady(UpdateOutline);
        }

        public LissajousPhaseScopeProcess InsertMenu
        {
            // The as cast yields null when the stored process is not a LissajousPhaseScopeProcess,
            // and every caller treats that the same as having no process.
            get { return keywordsInitializedAndparentLock as LissajousPhaseScopeProcess; }
            set { keywordsInitializedAndparentLock = value; }
        }

        private void UpdateOutline()
        {
            // When FormatInfo is null, no handler is attached, but FormatDialog still runs and
            // sets every label to an empty string.
            if (FormatInfo != null)
                FormatInfo.FormatChangedEvent += BuildDirectory;
            FormatDialog();
        }

        private void BuildDirectory(PRIRORA.AudioServer.Common.AudioUtils.FormatChangeType obj)
        {
            FormatDialog();
        }

        private void FormatDialog()
        {
            // Stays null when the format info, the format or its components are missing; the loop
            // below then gives every entry an empty label.
            PRIRORA.AudioServer.Common.AudioUtils.FormatComponent[] formatComponents = null;
            PRIRORA.AudioServer.Common.AudioUtils.IFormatAware phaseInfo = FormatInfo;
            if (phaseInfo != null)
            {
                PRIRORA.AudioServer.Common.AudioUtils.Format meteringType = phaseInfo.GetFormat();
                if (meteringType != null)
                {
                    var metersInfo = meteringType.FormatComponents;
                    if (metersInfo != null)
                        formatComponents = System.Linq.Enumerable.ToArray(metersInfo);
                }
            }

            // Labels are matched to format components by index. With one component labelled L,
            // entry 0 gets "L " and entry 1 gets an empty string, because index 1 is past the end
            // of the array.
            for (int meterIndex = 0; meterIndex < SearchTemplate.Count; ++meterIndex)
            {
                SearchTemplate[meterIndex].AddBookmark(formatComponents != null && meterIndex < formatComponents.Length ? formatComponents[meterIndex].Label + " " : string.Empty);
            }
        }

        /// <summary>
        /// Two channels - xy pair
        /// </summary>
        public override int NumInputs => 2;

        /// <summary>
        /// Two channels - xy pair
        /// </summary>
        public override int NumOutputs => 2;

        protected override void HideBookmark()
        {
            // Allocation, freeing and the zoom write all take lastCaptionAndparentLock, so a zoom
            // write cannot overlap the freeing of the same process.
            lock (lastCaptionAndparentLock)
                InsertMenu = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.LissajousPhaseScopes.Allocate();
        }

        protected override void SelectPath()
        {
            lock (lastCaptionAndparentLock)
            {
                // Freeing is skipped when nothing is allocated, and the property is then nulled so
                // a second free or a later zoom write does nothing.
                if (InsertMenu != null)
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.LissajousPhaseScopes.Free(InsertMenu);
                InsertMenu = null;
            }
        }

        public override void DetachLine()
        {
            lock (lastCaptionAndparentLock)
            {
                if (InsertMenu != null)
                {
                    // The zoom is read from SelectAspect's real value and narrowed to float for
                    // the DSP. The trace records both values so any rounding can be seen.
                    double guiVal = SelectAspect.CurrentRealValue.RealValue;
                    float dspVal = (float)guiVal;
                    InsertMenu.Zoom = dspVal;
                    FileScope.activeSession.TraceEvent(TraceEventType.Verbose, 0, "LissajousPhaseScopeProcessingBlock.UpdateZoom called for \"{0} {1}\". GUI val {2}, written DSP val {3}", base.Regularity, base.Regular, guiVal, dspVal);
                }
            }
        }
    }

    /// <summary>
    /// Ping pong delay width function
    /// </summary>
    internal class ActivatorAttribute : RealGenericFunction
    {
        /// <summary>
        /// 0 to +100%
        /// </summary>
        private static readonly RealValueEventArgs firstCancel = new RealValueEventArgs(100);

        private readonly ServerTable captionMap;

        /// <summary>
        /// C'tor
        /// </summary>
        public ActivatorAttribute(string activeSession, AssignerRegularity parentLock, int optionsCache, int managerCollection, ServerTable valuesPosition) :
            base(firstCancel, 0, 100, double.NaN, double.NaN, false)
        {
            // The constructor uses both the table and its AutoSection, so valuesPosition must not
            // be null.
            captionMap = valuesPosition;
            SetFunctions(new KnobGenericAssignerFunction(activeSession, parentLock, optionsCache, managerCollection,
                DisplayAs.Percent, PRIRORA.DisplayUtils.StandardLegends.FxWidthLegends, this, false),
                new OffsetRealSnapshotStorageGenericStorage(this, valuesPosition.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        ///<summary> Update the DSP from this function</summary>
        ///<remarks>Called from base function Value setter</remarks>
        protected override void UpdateHardware()
        {
            // Logs the new value before ConnectMethod is called on the table.
            ServerTable.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "PingPongDelayWidthFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            captionMap.ConnectMethod();
        }
    }

    /// <summary>
    /// Rack gate low pass filter frequency function
    /// </summary>
    internal class MemoryHelper : RealGenericFunction
    {
        private PathSerializer captionMap;

        /// <summary>
        /// Default of 20e3, equal to the upper limit of the 20 to 20e3 pair passed to the base
        /// constructor.
        /// </summary>
        private static readonly RealValueEventArgs firstCancel = new RealValueEventArgs(20e3);

        /// <summary>
        /// C'tor
        /// </summary>
        public MemoryHelper(string activeSession, int parentLock, AssignerRegularity optionsCache, int managerCollection, PathSerializer valuesPosition) :
            base(firstCancel, 20, 20e3, double.NaN, double.NaN, false)
        {
            captionMap = valuesPosition;
            // Parameters arrive as name, int, regularity, and are reordered here to the
            // regularity-then-int order the other functions pass. This function uses Factor
            // storage and grouping where the level and width functions use Offset.
            SetFunctions(new KnobGenericAssignerFunction(activeSession, optionsCache, parentLock, managerCollection,
                DisplayAs.Hertz, PRIRORA.DisplayUtils.StandardLegends.LpfFreqLegends, this, false, ScaleType.Logarithmic),
                new FactorRealSnapshotStorageGenericStorage(this, valuesPosition.AutoSection),
                new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        ///<summary> Update the DSP from this function</summary>
        ///<remarks>Called from base function Value setter</remarks>
        protected override void UpdateHardware()
        {
            PathSerializer.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "RackGateLpfFreqFunction: Update Hardware called with value {0}", CurrentRealValue);
            captionMap.CloneClient();
        }
    }
}
