/*
 * Builds a de-noiser processing block and keeps a DSP de-noiser process in step with its controls.
 * AssistantSettings creates and registers attack and release selectors, a threshold knob, six band
 * gain knobs and a range selector. Each function class's UpdateHardware calls back into its owner,
 * which locks cancelList, checks that a process is held, converts the control value and writes it
 * to the process. DisposeMenu allocates the process from DspEngine.AddCommand.DeNoisers and
 * SaveFunction frees it; while no process is held, every write is skipped. The remaining function
 * classes forward their changes to a PluginStream in the same way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using SettingsViewer = PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{

    //------------------------------------------------------------------------------
    // DeNoiser Module
    //------------------------------------------------------------------------------
    internal class AssistantSettings : BitmapSettings
    {
        // Integer select ReleaseSwitch
        private readonly ResourceInvoker nextLog;

        // Integer select AttackSwitch
        private readonly ComponentCollection logEnabled;

        // Integer select DeNoiserRangeSwitch
        private readonly PartitionSerializer messageCache;

        // Channel Assigner Source Knobs for thresholds
        private readonly BuilderEventArgs keywordsHeader;

        // Channel Assigner Source Knobs for gains
        private readonly DeNoiserGainFunction[] captionDisposed;

        /// <summary>
        /// Public and static so that the function classes below can trace through the same
        /// "DeNoiserBlock" source as their owner.
        /// </summary>
        static public readonly SeverityTraceSource rootFont = new SeverityTraceSource("DeNoiserBlock");
        /// <summary>
        /// Maps each range to six band centre frequencies in Hz, in ascending order.
        /// BatchBuildAssembly indexes each array up to captionDisposed.Length, so every entry must
        /// hold at least six values. ToggleStub reads only the first and last entries as the range
        /// bounds.
        /// </summary>
        static private readonly Dictionary<DeNoiserRange, double[]> nextKeywords = new Dictionary<DeNoiserRange, double[]>()
        {
            { DeNoiserRange.Full, new double[] { 35, 110, 340, 1058, 3286, 10211} },
            { DeNoiserRange.Low, new double[] { 26, 42, 70, 115, 189, 312} },
            { DeNoiserRange.LowMid, new double[] { 32, 83, 215, 557, 1442, 3730} },
            { DeNoiserRange.Mid, new double[] {266, 468, 825, 1454, 2564, 4519} },
            { DeNoiserRange.MidHigh, new double[] { 291, 616, 1304, 2761, 5844, 12371} },
            { DeNoiserRange.High, new double[] { 4534, 5826, 7486, 9618, 12359, 15880} }
        };

        public AssistantSettings(AssignerRegularity sectionID, int partnerControl, AutoSection eventValues, LedColourType deserializeAny = LedColourType.NotSet)
            : base(sectionID, partnerControl, eventValues, deserializeAny, false, false)
        {
            // The length 6 must match the loop below and the six centres per range in
            // nextKeywords.
            captionDisposed = new DeNoiserGainFunction[6];  // Six bands are constant, so it's OK to build fixed-length array
            // Each function gets this object as its owner, so its UpdateHardware can call the
            // matching update method here; StoreFunction registers it with the base block.
            StoreFunction(logEnabled = new ComponentCollection("DeNoiserAttack", partnerControl, sectionID, 0, this));
            StoreFunction(nextLog = new ResourceInvoker("DeNoiserRelease", partnerControl, sectionID, 0, this));
            StoreFunction(keywordsHeader = new BuilderEventArgs("DeNoiserThreshold", partnerControl, sectionID, 0, this));
            for (int i = 0; i < 6; i++)
            {
                // Each gain function receives its band index i, where the other functions pass 0.
                // RegisterStream uses the same index to find the knob and the DSP band.
                StoreFunction(captionDisposed[i] = new DeNoiserGainFunction("DeNoiserGain", partnerControl, sectionID, i, this));
            }
            StoreFunction(messageCache = new PartitionSerializer("DeNoiserRange", partnerControl, sectionID, 0, this));
            // This has to run after messageCache is assigned on the line above, because it reads
            // the current range to label the band knobs.
            BatchBuildAssembly();

            // Selects
            ToggleLine(sectionID, partnerControl); // Attack selector
            // Builds the Slow, Fast and cycling switches for release, following the same pattern
            // as the attack selector.
            SelectSolution(sectionID, partnerControl); // Release selector
            // The range labels call ToggleStub, which depends only on the static table, so it is
            // safe to call it during construction.
            ViewView(sectionID, partnerControl); // range selector

            SelectDrive("DeNoiserIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);

            // On a sample-rate change, the handler subscribed below pushes the new rate to the
            // process through ReduceDatabase and FindProject.
            AddResetFunction("DeNoiserReset");

            // Hook up events
            SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += ReduceDatabase;
        }

        /// <summary>
        /// Casts the base messageList with "as", so it yields null both when nothing is allocated
        /// and when messageList holds another type; every update method treats null as "nothing to
        /// write".
        /// </summary>
        private DeNoiserProcess CopyGroup
        {
            get { return messageList as DeNoiserProcess; }
            set { messageList = value; }
        }

        private void ToggleLine(AssignerRegularity sectionID, int partnerControl)
        {
            // The first two switches set a fixed value. The third has no fixed value and steps
            // through the attack values, using the standard dynamics legends.
            new EnumToSwitch<DeNoiserAttack>("DeNoiserAttack", sectionID, partnerControl, 0, "DeNoiserAttackSlow", new string[] { "Slow" }, DeNoiserAttack.Slow);
            new EnumToSwitch<DeNoiserAttack>("DeNoiserAttack", sectionID, partnerControl, 0, "DeNoiserAttackFast", new string[] { "Fast" }, DeNoiserAttack.Fast);
            new EnumToSwitch<DeNoiserAttack>("DeNoiserAttack", sectionID, partnerControl, 0, "DeNoiserAttackCycle", StandardLegends.DynAttackLegends);
        }

        private void SelectSolution(AssignerRegularity sectionID, int partnerControl)
        {
            new EnumToSwitch<DeNoiserRelease>("DeNoiserRelease", sectionID, partnerControl, 0, "DeNoiserReleaseSlow", new string[] { "Slow" }, DeNoiserRelease.Slow);
            new EnumToSwitch<DeNoiserRelease>("DeNoiserRelease", sectionID, partnerControl, 0, "DeNoiserReleaseFast", new string[] { "Fast" }, DeNoiserRelease.Fast);
            new EnumToSwitch<DeNoiserRelease>("DeNoiserRelease", sectionID, partnerControl, 0, "DeNoiserReleaseCycle", StandardLegends.DynReleaseLegends);
        }

        private void ViewView(AssignerRegularity sectionID, int partnerControl)
        {
            // Each label set goes from short to long, and the long form adds the span from
            // ToggleStub. For example, Full gives "Full 35Hz-10.2kHz", because 10211 / 1000
            // formatted with F1 is "10.2".
            new EnumToSwitch<DeNoiserRange>("DeNoiserRange", sectionID, partnerControl, 0, "DeNoiserRangeFull", new string[] { "Full", "Full " + ToggleStub(DeNoiserRange.Full) }, DeNoiserRange.Full);
            new EnumToSwitch<DeNoiserRange>("DeNoiserRange", sectionID, partnerControl, 0, "DeNoiserRangeLow", new string[] { "Low", "Low " + ToggleStub(DeNoiserRange.Low) }, DeNoiserRange.Low);
            new EnumToSwitch<DeNoiserRange>("DeNoiserRange", sectionID, partnerControl, 0, "DeNoiserRangeLowMid", new string[] { "LoMd", "Lo Mid", "Low Mid", "Low Mid " + ToggleStub(DeNoiserRange.LowMid) }, DeNoiserRange.LowMid);
            new EnumToSwitch<DeNoiserRange>("DeNoiserRange", sectionID, partnerControl, 0, "DeNoiserRangeMid", new string[] { "Mid", "Mid " + ToggleStub(DeNoiserRange.Mid) }, DeNoiserRange.Mid);
            new EnumToSwitch<DeNoiserRange>("DeNoiserRange", sectionID, partnerControl, 0, "DeNoiserRangeMidHigh", new string[] { "MdHi", "Mid Hi", "Mid High", "Mid High " + ToggleStub(DeNoiserRange.MidHigh) }, DeNoiserRange.MidHigh);
            new EnumToSwitch<DeNoiserRange>("DeNoiserRange", sectionID, partnerControl, 0, "DeNoiserRangeHigh", new string[] { "High", "High " + ToggleStub(DeNoiserRange.High) }, DeNoiserRange.High);
            // A cycling switch with no fixed value, which steps through the ranges.
            new EnumToSwitch<DeNoiserRange>("DeNoiserRange", sectionID, partnerControl, 0, "DeNoiserRangeCycle", new string[] { "Rnge", "Range" });
        }

        #region Serialisation
        protected override void DisposeMenu()
        {
            // Allocation and freeing happen under the same lock that the update methods take, so
            // no update can see the process change mid-write.
            lock (cancelList)
            {
                // Draws a process from the engine's de-noiser pool; SaveFunction returns it.
                CopyGroup = DspEngine.AddCommand.DeNoisers.Allocate();
            }
        }
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                // The process is freed only if one is held and is then cleared. A second call
                // therefore does not free it twice, and later updates skip their writes.
                if (CopyGroup != null)
                {
                    DspEngine.AddCommand.DeNoisers.Free(CopyGroup);
                }
                CopyGroup = null;
            }
        }
        #endregion Serialisation

        #region Mapping
        /// <summary>
        /// Event handler for the sample-rate ValueChanged event; it ignores both arguments and
        /// reapplies the current rate.
        /// </summary>
        private void ReduceDatabase(object theLedValueEventArgs, EventArgs e)
        {
            FindProject();
        }

        protected double BuildBuilder()
        {
            return SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        public void FindProject()
        {
            lock (cancelList)
            {
                // Writes the rate only if the process implements ISampleRateAwareProcess; the "is"
                // test is also false when CopyGroup is null.
                if (CopyGroup != null && CopyGroup is ISampleRateAwareProcess)
                {
                    double sampleRate = BuildBuilder();
                    ((ISampleRateAwareProcess)CopyGroup).SampleRate = sampleRate;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0,
                        "DeNoiserProcessingBlock.UpdateSampleRate() called for \"{0} {1}\". Written DSP value SampleRate={2}",
                        Regularity, Regular, sampleRate);
                }
            }
        }

        /// <summary>
        /// Called when the range selector value changes.
        /// </summary>
        public void CloneToolbox()
        {
            // Relabels the band knobs before taking the lock, because the band centres depend on
            // the new range; this happens even when no process is allocated.
            BatchBuildAssembly();
            lock (cancelList)
            {
                if (CopyGroup != null)
                {
                    DeNoiserRange guiValue = messageCache.CurrentEnumValue.EnumValue;
                    // The DSP receives the enum's underlying integer, so the DeNoiserRange values
                    // must match the range numbers the process expects.
                    int dspValue = (int)guiValue;
                    CopyGroup.Range = dspValue;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0,
                        "DeNoiserProcessingBlock.UpdateRange() called for \"{0} {1}\". GUI value {2}, written DSP value Range={3}",
                        Regularity, Regular, guiValue, dspValue);
                }
            }
        }

        /// <summary>
        /// Called when the Threshold knob value changes.
        /// </summary>
        public void EnableAspect()
        {
            lock (cancelList)
            {
                if (CopyGroup != null)
                {
                    double guiValue = keywordsHeader.CurrentRealValue.RealValue;
                    // The threshold knob works in dB, and the process takes the value converted by
                    // DBToGain.
                    double dspValue = ProcessingBlockUtils.DBToGain(guiValue);
                    CopyGroup.Threshold = dspValue;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0,
                        "DeNoiserProcessingBlock.UpdateThreshold() called for \"{0} {1}\". GUI value {2}, written DSP value threshold={3}",
                        Regularity, Regular, guiValue, dspValue);
                }
            }
        }

        /// <summary>
        /// Called when one of the gain knob values changes.
        /// </summary>
        /// <param name="partnerControl">The band number, where 0 refers to the Low band of the filter.</param>
        public void RegisterStream(int partnerControl)
        {
            lock (cancelList)
            {
                if (CopyGroup != null)
                {
                    // partnerControl indexes the six-element gain array, so it must be 0 to 5; it
                    // is also passed unchanged as the DSP band number. The gain value is written
                    // without conversion.
                    double guiValue = captionDisposed[partnerControl].CurrentRealValue.RealValue;
                    double dspValue = guiValue;
                    CopyGroup.SetGain(partnerControl, dspValue);
                    rootFont.TraceEvent(TraceEventType.Verbose, 0,
                        "DeNoiserProcessingBlock.UpdateGain() called for \"{0} {1}\". GUI value {2}, bandNum {3}, written DSP value gain={4}",
                        Regularity, Regular, guiValue, partnerControl, dspValue);
                }
            }
        }

        /// <summary>
        /// Called when the Attack selector value changes.
        /// </summary>
        public void DeployDevice()
        {
            lock (cancelList)
            {
                if (CopyGroup != null)
                {
                    // Only Slow sets LongAtt to true; Fast or any other value writes false.
                    bool dspValue = logEnabled.CurrentEnumValue.EnumValue == DeNoiserAttack.Slow;
                    CopyGroup.LongAtt = dspValue;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0,
                        "DeNoiserProcessingBlock.UpdateAttack() called for \"{0} {1}\". Written DSP value longAtt={2}",
                        Regularity, Regular, dspValue);
                }
            }
        }

        /// <summary>
        /// Called when the Release selector value changes.
        /// </summary>
        public void ReduceDeployment()
        {
            lock (cancelList)
            {
                if (CopyGroup != null)
                {
                    // Only Slow sets LongRel to true; any other release value writes false.
                    bool dspValue = nextLog.CurrentEnumValue.EnumValue == DeNoiserRelease.Slow;
                    CopyGroup.LongRel = dspValue;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0,
                        "DeNoiserProcessingBlock.UpdateRelease() called for \"{0} {1}\". Written DSP value longRel={2}",
                        Regularity, Regular, dspValue);
                }
            }
        }

        #endregion Mapping

        #region Utility functions
        /// <summary>
        /// Update OSC assigner labels with current frequencies
        /// </summary>
        private void BatchBuildAssembly()
        {
            double[] centres;
            // If the current range is not in the table, the band legends keep their previous text.
            if (nextKeywords.TryGetValue(messageCache.CurrentEnumValue.EnumValue, out centres))
            {
                for (int i = 0; i < captionDisposed.Length; i++)
                {
                    // Values of 1000 Hz or more are shown in kHz with one decimal, and lower
                    // values in whole Hz. For example, 1058 gives "1.1kHz" and 340 gives "340Hz".
                    string centreText = centres[i] >= 1000 ? (centres[i] / 1000).ToString("F1") + "kHz" : centres[i].ToString("F0") + "Hz";
                    // Gives a short label and a longer one with a "Gain" prefix, matching the
                    // short-to-long legend arrays used elsewhere.
                    string[] legend = new[] { centreText, "Gain " + centreText };
                    ((AssignerFunction)captionDisposed[i].GenericAssignerFunction).ReplaceLegends(legend, true);
                }
            }
        }

        /// <summary>
        /// Construct frequency range tog stub - e.g. 35Hz-340Hz
        /// </summary>
        private string ToggleStub(DeNoiserRange range)
        {
            double[] centres;
            if (nextKeywords.TryGetValue(range, out centres))
            {
                double lowF = centres[0];
                double highF = centres[centres.Length - 1];
                // Each bound gets its own unit. For example, MidHigh (291 to 12371) gives
                // "291Hz-12.4kHz", and Low gives "26Hz-312Hz".
                string lowText = lowF < 1000 ? lowF.ToString("F0") : (lowF / 1000).ToString("F1");
                string highText = highF < 1000 ? highF.ToString("F0") : (highF / 1000).ToString("F1");
                return lowText + (lowF < 1000 ? "Hz" : "kHz") + "-" + highText + (highF < 1000 ? "Hz" : "kHz");
            }
            // For a range that is not in the table the stub is empty, so the label ends with the
            // range name and a trailing space.
            return string.Empty;
        }
        #endregion Utility functions
    }

    /// <summary>
    /// Release selector function, with Fast as its default; on change it traces the value and has
    /// its owner write LongRel.
    /// </summary>
    internal class ResourceInvoker : EnumGenericFunction<DeNoiserRelease>
    {
        /// <summary>
        /// The default value is static, so it is shared by every release function.
        /// </summary>
        static private readonly EnumValueEventArgs<DeNoiserRelease> currentCancel = EnumValueEventArgs<DeNoiserRelease>.GetEnumValueEventArgs(DeNoiserRelease.Fast);

        private AssistantSettings currentName;

        public ResourceInvoker(string sectionID, int partnerControl, AssignerRegularity eventValues, int rightConcat, AssistantSettings prevWarn)
            : base(currentCancel, null, false)
        {
            currentName = prevWarn;
            SetFunctions(new EnumGenericAssignerFunction<DeNoiserRelease>(sectionID, eventValues, partnerControl, rightConcat, StandardLegends.DynReleaseLegends, this),
                new SnapshotStorageGenericStorage(this, prevWarn.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            AssistantSettings.rootFont.TraceEvent(TraceEventType.Verbose, 0, "DeNoiserReleaseFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);
            currentName.ReduceDeployment();
        }
    }

    /// <summary>
    /// Threshold knob function; its base receives -80.0 and 0.0 along with the shared default of 0.
    /// On change it has its owner write the converted threshold.
    /// </summary>
    internal class BuilderEventArgs : RealGenericFunction
    {
        /// <summary>
        /// A single static default instance is shared by every threshold function.
        /// </summary>
        static private readonly RealValueEventArgs currentCancel = new RealValueEventArgs(0);

        private AssistantSettings currentName;

        public BuilderEventArgs(string sectionID, int partnerControl, AssignerRegularity eventValues, int rightConcat, AssistantSettings prevWarn)
            : base(currentCancel, -80.0, 0.0, double.NaN, double.NaN, false)
        {
            currentName = prevWarn;
            SetFunctions(new KnobGenericAssignerFunction(sectionID, eventValues, partnerControl, rightConcat, DisplayAs.DisplayAsGain, StandardLegends.DynThresholdLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, prevWarn.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            AssistantSettings.rootFont.TraceEvent(TraceEventType.Verbose, 0, "DeNoiserThresholdFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            currentName.EnableAspect();
        }
    }

    /// <summary>
    /// Knob function labelled "C" that belongs to a PluginStream; on change it calls ResolveLine on
    /// that stream rather than on a de-noiser owner.
    /// </summary>
    internal class BuilderEditor : RealGenericFunction
    {
        static private readonly RealValueEventArgs wrapperID = new RealValueEventArgs(0.0);
        static private readonly string[] childSession = { "C", "C Level" };

        private readonly PluginStream captionDisposed;

        public BuilderEditor(string sectionID, AssignerRegularity eventValues, int partnerControl, int rightConcat, PluginStream prevWarn)
            : base(wrapperID, -10000.0, 10.0, -85.0, double.NaN, false)
        {
            captionDisposed = prevWarn;
            // The grouping links this knob with the other duals, and single values are pushed to
            // snapshot storage.
            SetFunctions(new KnobGenericAssignerFunction(sectionID, eventValues, partnerControl, rightConcat, DisplayAs.DisplayAsGain, childSession, this),
                new SnapshotStorageGenericStorage(this, prevWarn.AutoSection), // push single values
                new LinkToMasterSlaveGenericGrouping(this)); // link with other duals
        }

        protected override void UpdateHardware()
        {
            captionDisposed.ResolveLine();
        }
    }

    /// <summary>
    /// Knob function labelled "L R" with the same construction as the "C" knob; on change it calls
    /// DisconnectAssistant on its PluginStream.
    /// </summary>
    internal class AspectSet : RealGenericFunction
    {
        static private readonly RealValueEventArgs wrapperID = new RealValueEventArgs(0.0);
        static private readonly string[] childSession = { "L R", "L R Level" };

        private readonly PluginStream captionDisposed;

        public AspectSet(string sectionID, AssignerRegularity eventValues, int partnerControl, int rightConcat, PluginStream prevWarn)
            : base(wrapperID, -10000.0, 10.0, -85.0, double.NaN, false)
        {
            captionDisposed = prevWarn;
            SetFunctions(new KnobGenericAssignerFunction(sectionID, eventValues, partnerControl, rightConcat, DisplayAs.DisplayAsGain, childSession, this),
                new SnapshotStorageGenericStorage(this, prevWarn.AutoSection), // push single values
                new LinkToMasterSlaveGenericGrouping(this)); // link with other duals
        }

        protected override void UpdateHardware()
        {
            captionDisposed.DisconnectAssistant();
        }

    }

    /// <summary>
    /// Selector function for the mono down-mix attenuation, with ZerodB as its default; on change
    /// it calls ListProcess on its PluginStream.
    /// </summary>
    internal class ClientAttribute : EnumGenericFunction<DownMixerAttenuation>
    {
        private static readonly EnumValueEventArgs<DownMixerAttenuation> wrapperCount = EnumValueEventArgs<DownMixerAttenuation>.GetEnumValueEventArgs(DownMixerAttenuation.ZerodB);
        private static readonly string[] childSession = { "Mono", "Mono Attenuation" };

        private readonly PluginStream captionDisposed;

        public ClientAttribute(string sectionID, AssignerRegularity eventValues, int partnerControl, int rightConcat, PluginStream prevWarn)
            : base(wrapperCount, null, false)
        {
            captionDisposed = prevWarn;
            // Unlike the knobs, this uses an enum assigner with the "Mono" legends.
            SetFunctions(new EnumGenericAssignerFunction<DownMixerAttenuation>(sectionID, eventValues, partnerControl, rightConcat, childSession, this),
                new SnapshotStorageGenericStorage(this, prevWarn.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            captionDisposed.ListProcess();
        }
    }


}
