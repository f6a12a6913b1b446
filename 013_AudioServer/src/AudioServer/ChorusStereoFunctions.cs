/*
 * Defines the controls of a stereo chorus effect block and the DSP wrapper they drive. Each knob
 * or switch function is wired in its constructor through SetFunctions, which gives it an assigner,
 * a storage policy and a grouping policy. Its UpdateHardware override then pushes the new value to
 * an owning block object. AspectSite keeps a ChorusStereoProcess in Keywords: HideBookmark
 * allocates it and SelectPath frees it, both under a lock on RawCaption. Its update methods take
 * the same lock, convert the current GUI values into DSP parameters, and do nothing while no
 * process is allocated.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;
using System.Diagnostics;

namespace AudioServer
{
    #region --------------  Index Functions for ChorusStereo  ---------------

    /// <summary>
    /// Switch assigner that forwards press and cancel events to its AssemblyContext. It can also
    /// force itself on for a dual operation and restore its earlier state afterwards.
    /// </summary>
    class AssistantProvider : SwitchGenericAssignerFunction
    {
        /// <summary>
        /// The same AssemblyContext object that is passed to the base constructor, kept here so the
        /// overrides can call it directly.
        /// </summary>
        private AssemblyContext m_chorusStereoIndex;

        public AssistantProvider(string regular, AssignerRegularity Regularity, int setterAddress,
            int conversionIndex, string[] valueAt, AssemblyContext process)
            : base(regular, Regularity, setterAddress, conversionIndex, valueAt, process)
        {
            m_chorusStereoIndex = process;
        }

        public override PRIRORA.NetworkTypes.ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, 
            ValueEventArgs currentUngroupedValue,
            ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            // Both casts use "as", so an input of another event type gives null and skips the
            // notification below. Base handling still runs in that case.
            SwitchValueEventArgs switchValue = linkedRawInputVal as SwitchValueEventArgs;
            BoolValueEventArgs outputValue = currentUngroupedValue as BoolValueEventArgs;

            if (null != switchValue && null != outputValue)
            {
                // Press calls IncreaseNetwork and Cancel calls RebuildActivator. Any other switch
                // event only reaches the base implementation.
                if (switchValue.SwitchValue == SwitchEventType.Press)
                {
                    m_chorusStereoIndex.IncreaseNetwork();
                }
                else if (switchValue.SwitchValue == SwitchEventType.Cancel)
                {
                        m_chorusStereoIndex.RebuildActivator();
                }
            }
            // Always delegated, so the base class sets ignoreAction and the returned value
            // whatever branch ran above.
            return base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
        }
        
        /// <summary>
        /// True only when the last BuildMethod(true) call found the context off, which means this
        /// object switched it on and must switch it off again.
        /// </summary>
        private bool m_wasOn = false;

        /// <summary>
        /// Calls come in pairs: BuildMethod(true) to enter the dual state, then BuildMethod(false)
        /// to leave it. A false call with no earlier true call only runs RebuildActivator.
        /// </summary>
        public void BuildMethod(bool dual)
        {
            if (true == dual)
            {
                // Records the old state before Input(On) changes it. For example, if
                // LocallyOnWithoutGrouping was false, m_wasOn becomes true.
                m_wasOn = !m_chorusStereoIndex.LocallyOnWithoutGrouping;
                Input(SwitchValueEventArgs.On);

                // Turn current one off if need be
                m_chorusStereoIndex.IncreaseNetwork();
            }
            else
            {
                // Sends Off only when the true call turned the context on. A context that was
                // already on stays on.
                if (true == m_wasOn)
                {
                    Input(SwitchValueEventArgs.Off);
                    // Cleared so a second false call cannot send Off again.
                    m_wasOn = false;
                }

                // Turn current one on if need be
                m_chorusStereoIndex.RebuildActivator();
            }
        }

        public void DeletePartition(LedValue state)
        {
            // A null state is replaced by the class default off LED value, so SetLedStates always
            // gets a non-null middle argument.
            SetLedStates(null, null == state ? s_defaultOffLedValue : state, null);
        }
    }


    /// <summary>
    /// Block with one input and one output whose only resource is a ConfigHelper. It is created in
    /// HideBookmark and released in SelectPath.
    /// </summary>
    class DialogQueue : XmlFileEventArgs
    {
        public DialogQueue(AssignerRegularity _ContentId, int _Regular)
            : base(_ContentId, _Regular, AutoSection.None, LedColourType.Purple, false, false)
        {
        }

        /// <summary>
        /// Typed view of the base Keywords slot. If Keywords holds another type, the getter gives
        /// null.
        /// </summary>
        private ConfigHelper EmitHandler
        {
            get { return Keywords as ConfigHelper; }
            set { Keywords = value; }
        }

        public override int NumInputs { get { return 1; } }
        public override int NumOutputs { get { return 1; } }

        protected override void HideBookmark()
        {
            // Locks RawCaption, the same object SelectPath locks, so creating and releasing the
            // helper cannot overlap.
            lock(RawCaption)
            {
                EmitHandler = ConfigHelper.ShowSolution(new ConfigHelper.FileList(SortDirectory));
            }
        }

        protected override void SelectPath()
        {
            lock (RawCaption)
            {
                // A null check lets SelectPath run before HideBookmark, or twice, without calling
                // PrintAction on null.
                if (null != EmitHandler)
                {
                    EmitHandler.PrintAction();
                }
                // Cleared even when the helper was already null, so a later HideBookmark always
                // starts from an empty slot.
                EmitHandler = null;
            }
        }
    }

    /// <summary>
    /// On/off function that starts false and uses the "Dim" legends. It has no storage and no
    /// grouping, so its value is neither saved nor linked.
    /// </summary>
    class StreamConverter : BoolGenericFunction
    {
        /// <summary>
        /// Shared initial value for every instance, passed to the base constructor together with
        /// false.
        /// </summary>
        static private BoolValueEventArgs s_firstName = BoolValueEventArgs.False;
        static private string[] s_bindingPath = { "Dim", "Dim State" };
        private SymbolList _backgroundPath;

        public StreamConverter(string regular, AssignerRegularity Regularity, int setterAddress, int conversionIndex, SymbolList tabTracker)
            : base(s_firstName, false)
        {
            this._backgroundPath = tabTracker;
            // The switch assigner gets this function as its target. NoGenericStorage and
            // NoGenericGrouping turn off persistence and linking.
            SetFunctions(new SwitchGenericAssignerFunction(regular, Regularity, setterAddress, conversionIndex, s_bindingPath, this),
                        new NoGenericStorage(this),
                        new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // Each hardware update is passed straight to the SymbolList given at construction.
            _backgroundPath.ConnectQueue();
        }
    }

    #endregion ----------  End of Index Functions for ChorusStereo  ------------

    #region --------------  Standard Functions for ChorusStereo  ---------------

    /// <summary>
    /// Real-valued level function that starts at 0. Its base range arguments are -40 and 0, and it
    /// is shown with one decimal place.
    /// </summary>
    class DomainInfo : RealGenericFunction
    {
        static private RealValueEventArgs s_firstCaption = new RealValueEventArgs(0);
        static private string[] s_lastArea = { "Dim", "Dim Level" };
        private SymbolList captionMap;

        public DomainInfo(string regular, AssignerRegularity Regularity, int setterAddress, int conversionIndex, SymbolList valueAt)
            : base(s_firstCaption, -40, 0, double.NaN, double.NaN, false)
        {
            this.captionMap = valueAt;
            // Uses a linear scale with a step of 1 and delta link behaviour. Show-file storage
            // under OutLvl keeps the value with the project item, and NoGenericGrouping turns off
            // linking.
            SetFunctions(new KnobGenericAssignerFunction(regular, Regularity, setterAddress, conversionIndex, DisplayAs.Numericonedp, s_lastArea, this, false, ScaleType.Linear, double.NaN, double.NaN, 1d, PRIRORA.NetworkTypes.DisplayUnits.Percent, KnobGenericAssignerFunction.LinkBehaviour.Delta, false, false),
                        new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.OutLvl),
                        new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // The update goes only to the SymbolList. This function reads no value here.
            captionMap.UnregisterPath();
        }
    }


    /// <summary>
    /// Band-mix knob that starts at 50 within a base range of 0 to 100. It uses offset-based
    /// snapshot storage and offset-relative master/slave grouping.
    /// </summary>
    class BookmarkScope : RealGenericFunction
    {
        static private RealValueEventArgs s_errorSelected = new RealValueEventArgs(50.0f);
        private DockingPaneSet sessionKey;

        public BookmarkScope(string regular, int optionsCache, AssignerRegularity Regularity, int setterAddress, DockingPaneSet refreshMap)
            : base(s_errorSelected, 0, 100, double.NaN, double.NaN, false)
        {
            this.sessionKey = refreshMap;
            // optionsCache and setterAddress are passed in that order into the knob's third and
            // fourth arguments. The storage uses the AutoSection of the DockingPaneSet passed in.
            SetFunctions(new KnobGenericAssignerFunction(regular, Regularity, optionsCache, setterAddress, DisplayAs.Automatic, new string[] { "BMix", "Band Mix" }, this, false, ScaleType.Linear, double.NaN, double.NaN, 1d, PRIRORA.NetworkTypes.DisplayUnits.Percent, KnobGenericAssignerFunction.LinkBehaviour.Delta, false, false),
                         new OffsetRealSnapshotStorageGenericStorage(this, refreshMap.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // Traces the new value at Verbose level before DetachDirectory is called on the stored
            // DockingPaneSet.
            DockingPaneSet.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "ChorusBandSplitBandMixFunction: Update Hardware called with value {0}", CurrentRealValue);
            sessionKey.DetachDirectory();
        }
    }


    /// <summary>
    /// Mod-depth knob for the high band that starts at 22 within 0 to 100. Like BookmarkScope it
    /// uses offset storage and offset grouping.
    /// </summary>
    class DeploymentDesigner : RealGenericFunction
    {
        static private RealValueEventArgs s_firstCaption = new RealValueEventArgs(22.0f);
        private DockingPaneSet sessionKey;

        public DeploymentDesigner(string regular, int optionsCache, AssignerRegularity Regularity, int setterAddress, DockingPaneSet refreshMap)
            : base(s_firstCaption, 0, 100, double.NaN, double.NaN, false)
        {
            this.sessionKey = refreshMap;
            SetFunctions(new KnobGenericAssignerFunction(regular, Regularity, optionsCache, setterAddress, DisplayAs.Automatic, StandardLegends.ModDepthHighLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1d, DisplayUnits.Percent, KnobGenericAssignerFunction.LinkBehaviour.Delta, false, false),
                         new OffsetRealSnapshotStorageGenericStorage(this, refreshMap.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            DockingPaneSet.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "ChorusBandSplitModDepthHighFunction: Update Hardware called with value {0}", CurrentRealValue);
            // The argument 2 is passed unchanged to DeployServer on the stored DockingPaneSet.
            sessionKey.DeployServer(2);
        }
    }


    /// <summary>
    /// Mod-rate knob that starts at 2.6 within 0.01 to 10 on a log scale. It uses factor-based
    /// storage and grouping instead of offset-based ones.
    /// </summary>
    class PathStream : RealGenericFunction
    {
        static private RealValueEventArgs s_firstCaption = new RealValueEventArgs(2.6d);
        private DockingPaneSet sessionKey;

        /// <summary>
        /// directionActionLocation defaults to 1. It fills the knob argument slot where the other
        /// functions pass a literal 1d.
        /// </summary>
        public PathStream(string regular, int optionsCache, AssignerRegularity Regularity, int setterAddress, DockingPaneSet refreshMap, double directionActionLocation = 1)
            : base(s_firstCaption, 0.01, 10, double.NaN, double.NaN, false)
        {
            this.sessionKey = refreshMap;
            SetFunctions(new KnobGenericAssignerFunction(regular, Regularity, optionsCache, setterAddress, DisplayAs.Numerictwodp, StandardLegends.ModRateMidLegends, this, false, ScaleType.Log, double.NaN, double.NaN, directionActionLocation, DisplayUnits.Percent, KnobGenericAssignerFunction.LinkBehaviour.Delta, false, false),
                         new FactorRealSnapshotStorageGenericStorage(this, refreshMap.AutoSection),
                         new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            DockingPaneSet.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "ChorusBandSplitModRateMidFunction: Update Hardware called with value {0}", CurrentRealValue);
            // The argument 1 is passed unchanged to InsertRegistry on the stored DockingPaneSet.
            sessionKey.InsertRegistry(1);
        }
    }


    /// <summary>
    /// Mod-rate knob that starts at 0.8 within 0.01 to 10 on a log scale, with two decimal places
    /// and factor storage and grouping.
    /// </summary>
    class BookmarkInfo : RealGenericFunction
    {
        static private RealValueEventArgs s_firstCaption = new RealValueEventArgs(0.8d);
        private DiskStack sortTemplate;

        public BookmarkInfo(string regular, int optionsCache, AssignerRegularity Regularity, int setterAddress, DiskStack refreshMap)
            : base(s_firstCaption, 0.01, 10, double.NaN, double.NaN, false)
        {
            this.sortTemplate = refreshMap;
            SetFunctions(new KnobGenericAssignerFunction(regular, Regularity, optionsCache, setterAddress, DisplayAs.Numerictwodp, StandardLegends.ModRateLegends, this, false, ScaleType.Log, double.NaN, double.NaN, 1d, PRIRORA.NetworkTypes.DisplayUnits.Percent, KnobGenericAssignerFunction.LinkBehaviour.Delta, false, false),
                         new FactorRealSnapshotStorageGenericStorage(this, refreshMap.AutoSection),
                         new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            DiskStack.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "ChorusGuitarModRateFunction: Update Hardware called with value {0}", CurrentRealValue);
            // Calls the overload of InsertRegistry on DiskStack that takes no argument.
            sortTemplate.InsertRegistry();
        }
    }


    /// <summary>
    /// Width knob that starts at 50 within 0 to 100, with offset storage and offset grouping. Its
    /// update goes to DiskStack.ConnectMethod.
    /// </summary>
    class MenuItemAttribute : RealGenericFunction
    {
        static private RealValueEventArgs s_firstCaption = new RealValueEventArgs(50.0f);
        private DiskStack sortTemplate;

        public MenuItemAttribute(string regular, int optionsCache, AssignerRegularity Regularity, int setterAddress, DiskStack refreshMap)
            : base(s_firstCaption, 0, 100, double.NaN, double.NaN, false)
        {
            SetFunctions(new KnobGenericAssignerFunction(regular, Regularity, optionsCache, setterAddress, DisplayAs.Automatic, StandardLegends.FxWidthLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1d, PRIRORA.NetworkTypes.DisplayUnits.Percent, KnobGenericAssignerFunction.LinkBehaviour.Delta, false, false),
                         new OffsetRealSnapshotStorageGenericStorage(this, refreshMap.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
            // Assigned after SetFunctions, unlike the other functions in this file, which assign
            // the target first.
            this.sortTemplate = refreshMap;
        }

        protected override void UpdateHardware()
        {
            DiskStack.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "ChorusGuitarWidthFunction: Update Hardware called with value {0}", CurrentRealValue);
            sortTemplate.ConnectMethod();
        }
    }


    /// <summary>
    /// Mod-depth knob for AspectSite that starts at 8 within 0 to 100. Its updates go to
    /// AspectSite.DeployServer, which scales the value before writing it to the DSP.
    /// </summary>
    class AspectService : RealGenericFunction
    {
        static private RealValueEventArgs s_firstCaption = new RealValueEventArgs(8.0d);
        private AspectSite callerSet;

        public AspectService(string regular, int optionsCache, AssignerRegularity Regularity, int setterAddress, AspectSite sortPath)
            : base(s_firstCaption, 0, 100, double.NaN, double.NaN, false)
        {
            this.callerSet = sortPath;
            SetFunctions(new KnobGenericAssignerFunction(regular, Regularity, optionsCache, setterAddress, DisplayAs.Automatic, StandardLegends.ModDepthLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1d, PRIRORA.NetworkTypes.DisplayUnits.Percent, KnobGenericAssignerFunction.LinkBehaviour.Delta, false, false),
                         new OffsetRealSnapshotStorageGenericStorage(this, sortPath.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            AspectSite.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "ChorusStereoModDepthFunction: Update Hardware called with value {0}", CurrentRealValue);
            // DeployServer reads this function's CurrentRealValue back through the s_parentModAdd
            // field of AspectSite. It does not receive the value as an argument.
            callerSet.DeployServer();
        }
    }

    //------------------- non generic function ------------//
    class AspectSite : XmlFileEventArgs
    {
        /// <summary>
        /// Static trace source shared by every AspectSite instance. AspectService also writes to it
        /// before calling DeployServer.
        /// </summary>
        public static SeverityTraceSource sessionHandle = new SeverityTraceSource("ChorusStereoBlock");
        /// <summary>
        /// Used below as the wet volume for the Six case of BatchBuildTemplate.
        /// </summary>
        const double c_minus3dBGain = 0.7079457843841379;
        /// <summary>
        /// Mix control whose current value AttachDirectory reads.
        /// </summary>
        private DatabaseScope s_extensionInit;
        /// <summary>
        /// Mod-rate control whose current value InsertRegistry reads.
        /// </summary>
        private ProcessProvider s_sectionRef;
        /// <summary>
        /// Mod-depth control whose current value DeployServer reads.
        /// </summary>
        private AspectService s_parentModAdd;
        /// <summary>
        /// Width control whose current value ConnectMethod reads.
        /// </summary>
        private FileSerializer s_collectionKind;
        /// <summary>
        /// Voices control whose enum value BatchBuildTemplate reads.
        /// </summary>
        private EditorStack s_extensionRelease;

        /// <summary>
        /// Holds the allocated DSP process in the base Keywords slot. It is null before
        /// HideBookmark runs and after SelectPath runs.
        /// </summary>
        private ChorusStereoProcess CopyBuilder
        {
            get { return Keywords as ChorusStereoProcess; }
            set { Keywords = value; }
        }

        public AspectSite(AssignerRegularity _ContentId, int _Regular, AutoSection _TopContrast,
                          LedColourType _LedAllocate = LedColourType.Blue)
            : base(_ContentId, _Regular, _TopContrast, _LedAllocate, false, false)
        {
            //-- Std controls
            StoreFunction(s_extensionInit = new DatabaseScope("ChorusStereoMix", _Regular, _ContentId, 0, this));
            // Each function is registered with StoreFunction and also kept in a field, so the
            // update methods can read its current value without a lookup.
            StoreFunction(s_sectionRef = new ProcessProvider("ChorusStereoModRate", _Regular, _ContentId, 0, this));
            StoreFunction(s_parentModAdd = new AspectService("ChorusStereoModDepth", _Regular, _ContentId, 0, this));
            StoreFunction(s_collectionKind = new FileSerializer("ChorusStereoWidth", _Regular, _ContentId, 0, this));
            StoreFunction(s_extensionRelease = new EditorStack("ChorusStereoVoices", _Regular, _ContentId, 0, this));

            //-- Voice selector switches
            InitVoiceSelectorSwitches(_ContentId, _Regular);

            //-- Index functions
            ReduceToolbar("ChorusStereoIn", true, PaneStream.XmlFileInvoker.parentLock, StandardLegends.FxInLegends);

            //-- Reset function
            AddResetFunction("ChorusStereoReset");
        }

        /// <summary>
        /// Builds five EnumToSwitch objects for the "ChorusStereoVoices" function. The results are
        /// not kept in fields.
        /// </summary>
        private void InitVoiceSelectorSwitches(AssignerRegularity regular, int _Regular)
        {
            // The first four switches each pass one fixed ChorusVoices value with a single-number
            // legend: Two, Four, Six and Eight.
            new EnumToSwitch<ChorusVoices>("ChorusStereoVoices", regular, _Regular, 0, "ChorusStereoVoicesTwo", new string[] { "2" }, ChorusVoices.Two,
                                                    AssignerFunctionLocation.Std, null, null, true, false);
            new EnumToSwitch<ChorusVoices>("ChorusStereoVoices", regular, _Regular, 0, "ChorusStereoVoicesFour", new string[] { "4" }, ChorusVoices.Four,
                                                    AssignerFunctionLocation.Std, null, null, true, false);
            new EnumToSwitch<ChorusVoices>("ChorusStereoVoices", regular, _Regular, 0, "ChorusStereoVoicesSix", new string[] { "6" }, ChorusVoices.Six,
                                                    AssignerFunctionLocation.Std, null, null, true, false);
            new EnumToSwitch<ChorusVoices>("ChorusStereoVoices", regular, _Regular, 0, "ChorusStereoVoicesEight", new string[] { "8" }, ChorusVoices.Eight,
                                                    AssignerFunctionLocation.Std, null, null, true, false);
            // The fifth switch passes StandardLegends.ChorusVoicesLegends and null in the position
            // where the others pass a fixed enum value.
            new EnumToSwitch<ChorusVoices>("ChorusStereoVoices", regular, _Regular, 0, "ChorusStereoVoicesCycle", StandardLegends.ChorusVoicesLegends, null, null,
                                                    AssignerFunctionLocation.Std, null, null, null, true, false);
        }

        protected override void HideBookmark()
        {
            lock (RawCaption)
            {
                // Takes a ChorusStereoProcess from the DspEngine ChorusesStereo allocator. Every
                // non-null instance set here must later go back through Free in SelectPath.
                CopyBuilder = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.ChorusesStereo.Allocate();
            }
        }

        protected override void SelectPath()
        {
            lock (RawCaption)
            {
                // Freed only when allocated. The slot is then cleared, so a repeated SelectPath
                // does not free the same process twice.
                if (null != CopyBuilder)
                {
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.ChorusesStereo.Free(CopyBuilder);
                }
                CopyBuilder = null;
            }
        }

        public override int NumOutputs { get { return 2; } }

        public override int NumInputs { get { return 2; } }

        /// <summary>
        /// Writes the mix to the DSP as a fraction. For example, a GUI value of 50 becomes 50 / 100
        /// = 0.5.
        /// </summary>
        public void AttachDirectory()
        {
            // Every update method locks RawCaption, so a write cannot interleave with SelectPath
            // freeing the process.
            lock (RawCaption)
            {
                // With no allocated process the call does nothing and writes no trace.
                if (null != CopyBuilder)
                {
                    double guiMix = s_extensionInit.CurrentRealValue.RealValue;
                    double mix = guiMix / 100;

                    CopyBuilder.Mix = mix;

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0, @"ChorusStereoProcessingBlock.UpdateMix() called for ""{0} {1}"". GUI value {2}, written DSP values mix={3}",
                        this.Regularity, this.Regular, guiMix, mix);
                }
            }
        }

        /// <summary>
        /// Passes the GUI mod rate through unchanged as LfoDelta. For example, 2.6 is written as
        /// 2.6.
        /// </summary>
        public void InsertRegistry()
        {
            lock (RawCaption)
            {
                if (null != CopyBuilder)
                {
                    double guiModRate = s_sectionRef.CurrentRealValue.RealValue;
                    double modRate = guiModRate;

                    CopyBuilder.LfoDelta = modRate;

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0, @"ChorusStereoProcessingBlock.UpdateModRate() called for ""{0} {1}"". GUI value {2}, written DSP values lfoDelta={3}",
                        this.Regularity, this.Regular, guiModRate, modRate);
                }
            }
        }

        /// <summary>
        /// Converts the percentage depth to LfoDepth by dividing by 100 and halving the result. For
        /// example, 8 gives 0.08 * 0.5 = 0.04, and the maximum of 100 gives 0.5.
        /// </summary>
        public void DeployServer()
        {
            lock (RawCaption)
            {
                if (null != CopyBuilder)
                {
                    double guiModDepth = s_parentModAdd.CurrentRealValue.RealValue;
                    double modDepth = (guiModDepth / 100.0) * 0.5;

                    CopyBuilder.LfoDepth = modDepth;

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0, @"ChorusStereoProcessingBlock.UpdateModDepth() called for ""{0} {1}"". GUI value {2}, written DSP values lfoDepth={3}",
                        this.Regularity, this.Regular, guiModDepth, modDepth);
                }
            }
        }

        /// <summary>
        /// Writes the width as a fraction. For example, a GUI value of 50 gives 0.5.
        /// </summary>
        public void ConnectMethod()
        {
            lock (RawCaption)
            {
                if (null != CopyBuilder)
                {
                    double guiWidth = s_collectionKind.CurrentRealValue.RealValue;
                    double width = guiWidth / 100.0;

                    CopyBuilder.Width = width;

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0, @"ChorusStereoProcessingBlock.UpdateWidth() called for ""{0} {1}"". GUI value {2}, written DSP values width={3}",
                        this.Regularity, this.Regular, guiWidth, width);
                }
            }
        }

        /// <summary>
        /// Turns the selected voice count into a wet volume and four voice-slot volumes. Slot 0 is
        /// always 1, and each step from Two up to Eight enables one more slot.
        /// </summary>
        public void BatchBuildTemplate()
        {
            lock (RawCaption)
            {
                if (null != CopyBuilder)
                {
                    double wetVol;
                    double voice1Vol;
                    double voice2Vol;
                    double voice3Vol;

                    // Read under the same lock as the write below, so the chosen volumes match the
                    // process that receives them.
                    ChorusVoices guiVoices = s_extensionRelease.CurrentEnumValue.EnumValue;

                    switch (guiVoices)
                    {
                        case ChorusVoices.Two:
                            // Two enables only slot 0 and uses the highest wet volume in the
                            // table. The wet volume falls as voices are added: 1.41 for Two, 1 for
                            // Four, about 0.708 for Six and about 0.501 for Eight.
                            wetVol = 1.4125375446227544;
                            voice1Vol = 0;
                            voice2Vol = 0;
                            voice3Vol = 0;
                            break;

                        case ChorusVoices.Four:
                            wetVol = 1;
                            voice1Vol = 1;
                            voice2Vol = 0;
                            voice3Vol = 0;
                            break;

                        case ChorusVoices.Six:
                            wetVol = c_minus3dBGain;
                            voice1Vol = 1;
                            voice2Vol = 1;
                            voice3Vol = 0;
                            break;

                        case ChorusVoices.Eight:
                            wetVol = 0.5011872336272722;
                            voice1Vol = 1;
                            voice2Vol = 1;
                            voice3Vol = 1;
                            break;

                        default:
                            // An enum value outside the four cases silences the wet path and slots
                            // 1 to 3, and logs an Error trace. Slot 0 is still written as 1 below.
                            wetVol = 0;
                            voice1Vol = 0;
                            voice2Vol = 0;
                            voice3Vol = 0;
                            sessionHandle.TraceEvent(TraceEventType.Error, 0, "ChorusStereoProcessingBlock.UpdateVoices(): ERROR: Invalid guiVoices {0}",
                                    guiVoices);
                            break;
                    }

                    // The wet volume is written before the voice volumes, and both are written in
                    // every case, including the default.
                    CopyBuilder.WetVol = wetVol;
                    // The array always has four entries. For example, Six gives [1, 1, 1, 0].
                    CopyBuilder.SetVoiceVol(new double[4] { 1, voice1Vol, voice2Vol, voice3Vol });
                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0, @"ChorusStereoProcessingBlock.UpdateVoices() called for ""{0} {1}"". GUI value {2}, written DSP values wetVol={3}, voiceVol=[1.0,{4},{5},{6}]",
                        this.Regularity, this.Regular, guiVoices, wetVol, voice1Vol, voice2Vol, voice3Vol);
                }
            }
        }
    }
    #endregion --------------  End of Standard Functions for ChorusStereo ---------------
}
