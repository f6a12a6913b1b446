/*
 * Drives a de-esser DSP process from control functions stored in the constructor: filter
 * frequency, threshold, ratio, filter type, compression mode, external key, listen and a meter.
 * The functions shown here call back into a public method of this block from their UpdateHardware
 * override: the ratio function calls CopyReference and the threshold function calls ViewAssistant.
 * Each such method converts the current control value and writes it to the engine. The engine is
 * taken from the AddCommand.DeEssers pool in DisposeMenu and returned in SaveFunction. Every
 * method that touches it holds the cancelList lock, and the update methods do nothing while it is
 * null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    internal class DeEsserBlock : BitmapSettings, GroupInfo, TeltanexHelper, MemoryQueue
    {
        /// <summary>
        /// Passed to GetOutputSlot by QuoteConfig, so the slot reported to the solo code is the
        /// process's output slot 1, not slot 0.
        /// </summary>
        private const int stereoPairingSlot = 1;

        /// <summary>
        /// The function fields are kept so the update methods below can read each control's current
        /// value when writing to the engine.
        /// </summary>
        readonly DeviceSite filterFrequencyFunction;
        readonly TemplateConverter thresholdFunction;
        readonly LineConverter ratioFunction;
        readonly Window filterTypeFunction;
        readonly QueueHelper compressionModeFunction;
        readonly DeEsserUseExternalKeyFunction useExternalKeyFunction;
        readonly PluginDictionary listenFunction;
        readonly GroupAwareMeterAssignerFunction meterFunction;
        /// <summary>
        /// Set by GroupInfo.FormatPath and read by OrderDeployment; it stays null until FormatPath
        /// has been called.
        /// </summary>
        private SoloBusToFeed soloBusFeed;

        public DeEsserBlock(AssignerRegularity regularity, int regular, AutoSection autoSection, LedColourType ledColour = LedColourType.White)
            : base(regularity, regular, autoSection, ledColour, false, false)
        {
            StoreFunction(filterFrequencyFunction = new DeviceSite("DeEsserFiltFreq", regular, regularity, 0, this));
            StoreFunction(thresholdFunction = new TemplateConverter("DeEsserThresh", regular, regularity, 0, this));
            StoreFunction(ratioFunction = new LineConverter("DeEsserRatio", regular, regularity, 0, this));
            StoreFunction(filterTypeFunction = new Window("DeEsserFilterType", regular, regularity, 0, this));
            StoreFunction(compressionModeFunction = new QueueHelper("DeEsserCompMode", regular, regularity, 0, this));
            StoreFunction(useExternalKeyFunction = new DeEsserUseExternalKeyFunction("DeEsserUseExternalKey", regularity, regular, 0, this));
            StoreFunction(listenFunction = new PluginDictionary("DeEsserScListen", regularity, regular, 0, this, null, null, null, false), LedColourType.Blue);

            // The switches made by these two helpers use the names "DeEsserFilterType" and
            // "DeEsserCompMode", the same names given to filterTypeFunction and
            // compressionModeFunction above.
            AddAssignerFunctions(regularity, regular);
            AddToolbarFunctions(regularity, regular);
            new LatchToMomentarySwitch("DeEsserScListen", base.Regularity, base.Regular, 0, "DeEsserMomentaryScListen", true);
            SelectDrive("DeEsserIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            
            AddResetFunction("DeEsserReset");

            // The handler recomputes the filter coefficient and pushes the new rate, because
            // FiltFreqW0 is derived from the frequency divided by the current rate.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSampleRateChanged;
            AddGroupAwareFunction();

            StoreAssignerFunction(meterFunction = new SolutionList("DeEsserMeter", regularity, regular, 0, this, null, 0, DisplayAs.DisplayAsMeter));
        }

        public static readonly SeverityTraceSource nameToken = new SeverityTraceSource("DeEsserBlock");

        /// <summary>
        /// Views the base field messageList as a DeEsserProcess; the as-cast yields null if another
        /// type is stored there, and every caller tests for null under the cancelList lock.
        /// </summary>
        private DeEsserProcess AudioEngine
        {
            get => messageList as DeEsserProcess;
            set => messageList = value;
        }

        /// <summary>
        /// Two switches select high pass or band pass directly; the third steps through the list in
        /// order, HighPass then BandPass.
        /// </summary>
        private void AddAssignerFunctions(AssignerRegularity attrRegularity, int attrDomainName)
        {
            // Filter type
            new EnumToSwitch<DeEsserFilterType>("DeEsserFilterType", attrRegularity, attrDomainName, 0, "DeEsserFilterTypeHighPass", new string[] { "HP", "High Pass" }, DeEsserFilterType.HighPass, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<DeEsserFilterType>("DeEsserFilterType", attrRegularity, attrDomainName, 0, "DeEsserFilterTypeBandPass", new string[] { "BP", "Band Pass" }, DeEsserFilterType.BandPass, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<DeEsserFilterType>("DeEsserFilterType", attrRegularity, attrDomainName, 0, "DeEsserCycleFilterType", new string[] { "Type", "Filter Type" }, new List<DeEsserFilterType>()
            {
                DeEsserFilterType.HighPass,
                DeEsserFilterType.BandPass
            }, null, AssignerFunctionLocation.Here, null, null, null, true);
        }

        /// <summary>
        /// Same pattern as the filter type: one switch for each mode, plus one that cycles
        /// BandSplit then BroadBand.
        /// </summary>
        private void AddToolbarFunctions(AssignerRegularity attrRegularity, int attrDomainName)
        {
            // Comp mode
            new EnumToSwitch<DeEsserCompressionMode>("DeEsserCompMode", attrRegularity, attrDomainName, 0, "DeEsserCompModeBandSplit", new string[] { "Splt", "Split", "Band Split" }, DeEsserCompressionMode.BandSplit, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<DeEsserCompressionMode>("DeEsserCompMode", attrRegularity, attrDomainName, 0, "DeEsserCompModeBroadBand", new string[] { "Brd", "Broad", "Broad Band" }, DeEsserCompressionMode.BroadBand, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<DeEsserCompressionMode>("DeEsserCompMode", attrRegularity, attrDomainName, 0, "DeEsserCycleCompMode", new string[] { "Mode", "Comp Mode" }, new List<DeEsserCompressionMode>()
            {
                DeEsserCompressionMode.BandSplit,
                DeEsserCompressionMode.BroadBand
            }, null, AssignerFunctionLocation.Here, null, null, null, true);
        }

        /// <summary>
        /// Both steps read the rate again from GetSampleRate, so their order does not change the
        /// values written.
        /// </summary>
        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            InsertDockingPane();
            HideIcon();
        }

        /// <summary>
        /// Allocation happens under the same lock the update methods take, so none of them runs
        /// while the field is being replaced.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                AudioEngine = AddCommand.DeEssers.Allocate();
            }
        }

        /// <summary>
        /// Returns the process to the pool and clears the field; afterwards the update methods and
        /// QuoteConfig see null and write nothing. A null engine is never passed to Free.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (AudioEngine != null)
                {
                    AddCommand.DeEssers.Free(AudioEngine);
                }

                AudioEngine = null;
            }
        }

        void MemoryQueue.RemoveIcon()
        {
            meterFunction.UpdateMeterSourceInfo();
        }

        public override int NumInputs => 2;

        
        protected double GetSampleRate()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        /// <summary>
        /// Writes the rate through the engine's ISampleRateAwareProcess interface; with no engine
        /// allocated it only takes and releases the lock.
        /// </summary>
        public void HideIcon()
        {
            lock (cancelList)
            {
                ISampleRateAwareProcess sampleRateAwareProcess = this.AudioEngine;
                if (sampleRateAwareProcess != null)
                {
                    var current = this.GetSampleRate();
                    sampleRateAwareProcess.SampleRate = current;
                    ((TraceSource)nameToken).TraceEvent(TraceEventType.Verbose, 0, "UpdateSampleRate() called for \"{0} {1}\". Written DSP value {2}", (object)base.Regularity, (object)base.Regular, (object)current);
                }
            }
        }

        public void InsertDockingPane()
        {
            lock (cancelList)
            {
                if (this.AudioEngine != null)
                {
                    double realValue = filterFrequencyFunction.CurrentRealValue.RealValue;
                    // w0 = 2π·f/fs. For example, a value of 6000 at a rate of 48000 gives 2π·0.125
                    // ≈ 0.785.
                    double num = 6.283185307179586 * realValue / this.GetSampleRate();
                    AudioEngine.FiltFreqW0 = num;
                    ((TraceSource)nameToken).TraceEvent(TraceEventType.Verbose, 0, "UpdateFiltFreq() called for \"{0} {1}\". GUI value {2}, written DSP value {3}", (object)Regularity, (object)Regular, (object)realValue, (object)num);
                }
            }
        }

        public void ViewAssistant()
        {
            lock (cancelList)
            {
                if (AudioEngine != null)
                {
                    // The threshold value is passed through ProcessingBlockUtils.DBToLn before it
                    // is written; the engine never receives the raw control value.
                    double dbToLn = ProcessingBlockUtils.DBToLn(thresholdFunction.CurrentRealValue.RealValue);
                    AudioEngine.Threshold = dbToLn;
                    ((TraceSource)nameToken).TraceEvent(TraceEventType.Verbose, 0, "UpdateThreshold() called for \"{0} {1}\". Written value {2}", (object)base.Regularity, (object)base.Regular, (object)dbToLn);
                }
            }
        }

        public void CopyReference()
        {
            lock (cancelList)
            {
                if (this.AudioEngine != null)
                {
                    double ratio = RealValueConstants.MapPseudoInfinityToInfinity(this.ratioFunction.CurrentRealValue.RealValue);
                    // The engine receives the reciprocal of the ratio. A ratio of 4 is written as
                    // 0.25 and the default of 1 as 1.0; a value mapped to positive infinity
                    // becomes 0.
                    double num = 1.0 / ratio;
                    AudioEngine.Ratio = num;
                    ((TraceSource)nameToken).TraceEvent(TraceEventType.Verbose, 0, "UpdateRatio() called for \"{0} {1}\". Written value {2}", (object)base.Regularity, (object)base.Regular, (object)num);
                }
            }
        }

        public void DisconnectDialog()
        {
            lock (cancelList)
            {
                if (this.AudioEngine != null)
                {
                    var filterType = filterTypeFunction.CurrentEnumValue.EnumValue;
                    // Only BandPass sets BandpassState to true; HighPass writes false.
                    var bandpassState = filterType == DeEsserFilterType.BandPass;
                    AudioEngine.BandpassState = bandpassState;
                    ((TraceSource)nameToken).TraceEvent(TraceEventType.Verbose, 0, "UpdateFilterType() called for \"{0} {1}\". GUI value {2}, written DSP value BandpassState={3}", (object)base.Regularity, (object)base.Regular, (object)filterType, (object)bandpassState);
                }
            }
        }

        public void RegisterMenu()
        {
            lock (cancelList)
            {
                if (this.AudioEngine != null)
                {
                    var compressionMode = this.compressionModeFunction.CurrentEnumValue.EnumValue;
                    // Only BandSplit sets SplitState to true; BroadBand writes false.
                    var splitState = compressionMode == DeEsserCompressionMode.BandSplit;
                    AudioEngine.SplitState = splitState;
                    ((TraceSource)nameToken).TraceEvent(TraceEventType.Verbose, 0, "UpdateCompressionMode() called for \"{0} {1}\". GUI value {2}, written DSP value SplitState={3}", (object)base.Regularity, (object)base.Regular, (object)compressionMode, (object)splitState);
                }
            }
        }

        public void IncreasePartition()
        {
            lock (cancelList)
            {
                if (this.AudioEngine != null)
                {
                    // The boolean is copied straight to the engine without conversion.
                    var boolValue = useExternalKeyFunction.CurrentBoolValue.BoolValue;
                    AudioEngine.UseExternalKey = boolValue;
                    ((TraceSource)nameToken).TraceEvent(TraceEventType.Verbose, 0, "UpdateUseExternalKey({0}) called for \"{1} {2}\"", (object)boolValue, (object)base.Regularity, (object)base.Regular);
                }
            }
        }

        void GroupInfo.FormatPath(SoloBusToFeed soloBusToFeed)
        {
            // Stores the feed for OrderDeployment, then calls NavigateActivator on the listen
            // function; the ?. skips that call if listenFunction is null.
            soloBusFeed = soloBusToFeed;
            listenFunction?.NavigateActivator();
        }
        
        bool TeltanexHelper.OrderDeployment(AssignerRegularity regularity, int regular)
        {
            // Uses the feed last stored by FormatPath, which is still null if FormatPath has not
            // run.
            return SoloFeedHelpers.FeedsSoloBus(soloBusFeed, regularity, regular);
        }

        int? TeltanexHelper.QuoteConfig()
        {
            // Stays null when no engine is allocated. The lock keeps SaveFunction from freeing the
            // engine between the null test and GetOutputSlot.
            int? result = null;
            lock (cancelList)
            {
                if (AudioEngine != null)
                    result = AudioEngine.GetOutputSlot(stereoPairingSlot);
            }
            return result;
        }

        void TeltanexHelper.AllocateBuilder()
        {
            listenFunction?.NavigateActivator();
        }

        IPannerGains TeltanexHelper.NavigateMemory()
        {
            // No panner gains are reported for this block.
            return null;
        }

        FormatComponent TeltanexHelper.CleanEditor => FormatComponent;
    }
}
