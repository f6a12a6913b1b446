/*
 * A three-band compressor processing block that exposes its controls as generic functions and
 * turns their current values into settings on a pooled DSP process. The constructor builds the
 * band-wide functions (split frequencies, external key, and solo source with its four switches).
 * For each band it builds seven parameter functions, a reset function over them and a
 * gain-reduction meter, and it then subscribes to sample-rate changes. Each function's
 * UpdateHardware calls one Update method here. That method takes m_fastLockObj, reads the
 * function's current value, clamps or converts it, and writes it to the process. The process is
 * allocated on creation and returned to the pool on destroy, so Update calls outside that window
 * do nothing.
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
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    internal class MultiBandCompProcessingBlock : ProcessingBlock, ISoloBusFeedEvents, IProcessBlockEvents
    {
        /// <summary>
        /// Sizes every per-band array and bounds every band loop. BandToName only has real names
        /// for 0 to 2, so raising this gives legends such as "B3".
        /// </summary>
        private const int NumBands = 3;

        private readonly MomentarySoloFunction m_momentarySoloFunction;
        private readonly LowFreqFunction m_lowFreqFunction;
        private readonly HighFreqFunction m_highFreqFunction;
        /// <summary>
        /// All per-band arrays are indexed by band number. Each function is built with that same
        /// band, so when it calls UpdateX(band), the method reads back the function that called it.
        /// </summary>
        private readonly ThresholdFunction[] m_thresholdFunctions = new ThresholdFunction[NumBands];
        private readonly RatioFunction[] m_ratioFunctions = new RatioFunction[NumBands];
        private readonly AttackFunction[] m_attackFunctions = new AttackFunction[NumBands];
        private readonly ReleaseFunction[] m_releaseFunctions = new ReleaseFunction[NumBands];
        private readonly KneeFunction[] m_kneeFunctions = new KneeFunction[NumBands];
        private readonly MaxGRFunction[] m_maxGRFunctions = new MaxGRFunction[NumBands];
        private readonly MultiBandCompMakeUpFunction[] m_makeUpFunctions = new MultiBandCompMakeUpFunction[NumBands];
        private readonly UseExternalKeyFunction m_externalKeyFunction;
        private readonly MultiBandCompSourceFunction m_soloSourceFunction;
        private readonly MultiBandMeteringFunction[] m_gainReductionMeters = new MultiBandMeteringFunction[NumBands];
        private readonly SelectiveResetGenericFunction[] m_resetFunctions = new SelectiveResetGenericFunction[NumBands];

        #region Constructors etc.

        /// <summary>
        /// Each field is assigned inside the AddGenericFunction call that registers it. Every
        /// Update method reads these fields, so they are all set before the constructor returns.
        /// </summary>
        public MultiBandCompProcessingBlock(AssignerRegularity regularity, int regular,
                                            AutoSection section,
                                            LedColourType ledColour = LedColourType.Blue) :
            base(regularity, regular, section, ledColour, true)
        {
            // The GenericFunctions
            // Band-wide (e.g. frequency splits)
            AddGenericFunction(m_lowFreqFunction =
                                   new LowFreqFunction(
                                       "MultiBandCompLowFreq", regular, regularity, 0, this));
            AddGenericFunction(m_highFreqFunction =
                                   new HighFreqFunction("MultiBandCompHighFreq", regular, regularity, 0,
                                                        this));

            AddGenericFunction(
                m_externalKeyFunction =
                    new UseExternalKeyFunction("MultiBandCompUseExternalKey", regularity, regular, 0,
                                               this));
            AddGenericFunction(
                m_soloSourceFunction =
                    new MultiBandCompSourceFunction("MultiBandCompSoloSource", regularity, regular, 0, this));
            // Four switches are bound to the solo source function's assigner id, one for each
            // MultiBandCompSoloSource value. The switch objects are not kept in fields.
            new EnumToSwitch<MultiBandCompSoloSource>(m_soloSourceFunction.GenericAssignerFunction.Id,
                                                      "MultiBandCompSoloSource.PreFilter", new[] {"Pre", "Pre-Filter"},
                                                      MultiBandCompSoloSource.PreFilter,
                                                      AssignerFunctionLocation.ControlPanel);
            new EnumToSwitch<MultiBandCompSoloSource>(m_soloSourceFunction.GenericAssignerFunction.Id,
                                                      "MultiBandCompSoloSource.Low", new[] {"Low"},
                                                      MultiBandCompSoloSource.Low,
                                                      AssignerFunctionLocation.ControlPanel);
            new EnumToSwitch<MultiBandCompSoloSource>(m_soloSourceFunction.GenericAssignerFunction.Id,
                                                      "MultiBandCompSoloSource.Mid", new[] {"Mid"},
                                                      MultiBandCompSoloSource.Mid,
                                                      AssignerFunctionLocation.ControlPanel);
            new EnumToSwitch<MultiBandCompSoloSource>(m_soloSourceFunction.GenericAssignerFunction.Id,
                                                      "MultiBandCompSoloSource.High", new[] {"High"},
                                                      MultiBandCompSoloSource.High,
                                                      AssignerFunctionLocation.ControlPanel);

            // Per-band
            for (int band = 0; band < NumBands; band++)
            {
                // For the per-band functions, the band number is passed twice, as the index
                // argument and as the band argument.
                AddGenericFunction(m_thresholdFunctions[band] =
                                       new ThresholdFunction("MultiBandCompThreshold", regular, regularity, band,
                                                             band, this));
                AddGenericFunction(m_ratioFunctions[band] =
                                       new RatioFunction("MultiBandCompRatio", regular, regularity, band, band, this));
                AddGenericFunction(m_attackFunctions[band] =
                                       new AttackFunction("MultiBandCompAttack", regular, regularity, band, band, this));
                AddGenericFunction(m_releaseFunctions[band] =
                                       new ReleaseFunction("MultiBandCompRelease", regular, regularity, band, band,
                                                           this));
                AddGenericFunction(m_kneeFunctions[band] =
                                       new KneeFunction("MultiBandCompKnee", regular, regularity, band, band, this));
                AddGenericFunction(m_maxGRFunctions[band] =
                                       new MaxGRFunction("MultiBandCompMaxGR", regular, regularity, band, band,
                                                         this));
                AddGenericFunction(m_makeUpFunctions[band] =
                                       new MultiBandCompMakeUpFunction("MultiBandCompMakeUp", regular, regularity,
                                                                       band, band, this));

                // Collect the band ones into one SelectiveResetGenericFunction
                LinkedList<GenericFunction> configFuncs = new LinkedList<GenericFunction>();
                configFuncs.AddLast(m_thresholdFunctions[band]);
                configFuncs.AddLast(m_ratioFunctions[band]);
                configFuncs.AddLast(m_attackFunctions[band]);
                configFuncs.AddLast(m_releaseFunctions[band]);
                configFuncs.AddLast(m_kneeFunctions[band]);
                configFuncs.AddLast(m_maxGRFunctions[band]);
                configFuncs.AddLast(m_makeUpFunctions[band]);
                // For band 1 the legends become {"Mid", "Mid Reset"}.
                string bandName = BandToName(band);
                // BandToName will give something like "Low". "Low Reset".
                AddGenericFunction(m_resetFunctions[band] =
                                       new SelectiveResetGenericFunction(
                                           "MultiBandCompResetBand", regularity, regular, band, configFuncs,
                                           new string[] {bandName, bandName + " Reset"}));

                // Create meters- displays and gating functions
                AddAssignerFunction(m_gainReductionMeters[band] =
                                        new MultiBandMeteringFunction(
                                            "MultiBandCompMeter", regularity, regular, band, this, m_groupingAwareFunction,
                                            null, // No format behaviour as in normal processing blocks
                                            // as we only offer dynamics gain reduction.
                                            band, DisplayAs.MultiBandCompGR));
            }

            // Common functions
            AddGenericFunction(m_momentarySoloFunction =
                                   new MomentarySoloFunction("MultiBandCompScSolo", regularity, regular,
                                                             0, this), LedColourType.CyanDarkest);
            // This switch object is not kept in a field. It is linked by the name
            // "MultiBandCompScSolo", which it shares with the momentary solo function above.
            new LatchToMomentarySwitch("MultiBandCompScSolo", Regularity, Regular, 0,
                                       "MultiBandCompMomentaryScSolo",
                                       true);
            // Sets up the block's in/out context, using the FxIn legends.
            ClearContext("MultiBandCompIn", true,
                         FunctionClearAssigner.ActionToken.ProcessingBlock, StandardLegends.FxInLegends);
            // Registers a block-wide reset under "MultiBandCompReset", separate from the three
            // per-band reset functions.
            AddResetFunction("MultiBandCompReset");

            // Pick up clock sample rate changes
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += UpdateDspAll;
        }

        #endregion

        /// <summary>
        /// A static tracer shared by every instance of this block. MultiBandCompMakeUpFunction also
        /// uses it for its own trace.
        /// </summary>
        public static readonly SeverityTraceSource Tracer = new SeverityTraceSource("MultiBandCompBlock");

        #region DSP accessibility

        /// <summary>
        /// Views the base's m_audioEngineProcessBlock as a MultiBandCompProcess. The getter yields
        /// null if nothing is allocated or the object is another type. Every Update method checks
        /// for that null before writing.
        /// </summary>
        private MultiBandCompProcess TheMultiBandCompProcess
        {
            get { return m_audioEngineProcessBlock as MultiBandCompProcess; }
            set { m_audioEngineProcessBlock = value; }
        }

        /// <summary>
        /// Turns a band index into the text used for reset legends. 0, 1 and 2 give "Low", "Mid"
        /// and "High"; any other value gives "B" plus the number, for example 5 gives "B5".
        /// </summary>
        private static string BandToName(int band)
        {
            switch (band)
            {
                case 0: return "Low";
                case 1: return "Mid";
                case 2: return "High";
                default: return "B" + Convert.ToString(band);
            }
        }

        #endregion

        #region ProcessingBlock

        public override int NumInputs
        {
            get { return 2; }
        }

        /// <summary>
        /// Allocation happens under the same lock the Update methods take. They therefore see
        /// either no process or the fully assigned one.
        /// </summary>
        protected override void CreateAudioEngineProcessBlock()
        {
            lock (m_fastLockObj)
            {
                TheMultiBandCompProcess = DspProcessPool.MultiBandComps.Allocate();
            }
        }

        /// <summary>
        /// Returns the process to the pool and clears the field under the lock. Later Update calls
        /// become no-ops, and a second destroy skips Free because the field is already null.
        /// </summary>
        protected override void NotifyDestroy()
        {
            lock (m_fastLockObj)
            {
                if (TheMultiBandCompProcess != null)
                    DspProcessPool.MultiBandComps.Free(TheMultiBandCompProcess);
                TheMultiBandCompProcess = null;
            }
        }

        /// <summary>
        /// Extends the base copy to the three gain-reduction meters, one per band.
        /// </summary>
        public override void CopyOptions()
        {
            base.CopyOptions();
            for (int band = 0; band < NumBands; band++)
                m_gainReductionMeters[band].CopyOptions();
        }

        #endregion

        #region DSP update 

        /// <summary>
        /// Sample-rate event handler. It recomputes the two split frequencies and each band's
        /// attack and release. Threshold, ratio, knee, max gain reduction and make-up do not depend
        /// on the rate and are left alone.
        /// </summary>
        private void UpdateDspAll(object sender, EventArgs arg0)
        {
            UpdateLowFreq();
            UpdateHighFreq();
            for (int band = 0; band < NumBands; band++)
            {
                UpdateAttack(band);
                UpdateRelease(band);
            }
        }

        /// <summary>
        /// Reads the current clock rate each time it is called. Coefficients computed earlier
        /// therefore stay stale until UpdateDspAll runs after a rate change.
        /// </summary>
        protected double GetSampleRate()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }


        #region Frequency splits

        /// <summary>
        /// Converts the low split from Hz to radians per sample with 2·π·f / rate. For example, 100
        /// Hz at 48000 gives 2·π·100/48000 ≈ 0.01309.
        /// </summary>
        public void UpdateLowFreq()
        {
            lock (m_fastLockObj)
            {
                if (null != TheMultiBandCompProcess)
                {
                    double lowFreqHz = m_lowFreqFunction.CurrentRealValue.RealValue;
                    // Convert to rads/sample
                    float lowFreq = (float) ((2 * Math.PI * lowFreqHz) / GetSampleRate());

                    TheMultiBandCompProcess.LowFreq = lowFreq;
                    Tracer.TraceEvent(TraceEventType.Verbose, 0,
                                      // ReSharper disable once UseStringInterpolation
                                      ("MultiBandCompProcessingBlock.UpdateLowFreq() called for \"{0} {1}\". " +
                                       "GUI value {2}, written DSP value lowFreq={3}"), Regularity, Regular,
                                      lowFreqHz, lowFreq);
                }
            }
        }

        /// <summary>
        /// Uses the same Hz-to-radians conversion as UpdateLowFreq. For example, 5000 Hz at 48000
        /// gives ≈ 0.6545. Nothing here compares the high split with the low split.
        /// </summary>
        public void UpdateHighFreq()
        {
            lock (m_fastLockObj)
            {
                if (null != TheMultiBandCompProcess)
                {
                    double highFreqHz = m_highFreqFunction.CurrentRealValue.RealValue;
                    // Convert to rads/sample
                    float highFreq = (float) ((2 * Math.PI * highFreqHz) / GetSampleRate());

                    TheMultiBandCompProcess.HighFreq = highFreq;
                    Tracer.TraceEvent(TraceEventType.Verbose, 0,
                                      // ReSharper disable once UseStringInterpolation
                                      ("MultiBandCompProcessingBlock.UpdateHighFreq() called for \"{0} {1}\". " +
                                       "GUI value {2}, written DSP value highFreq={3}"), Regularity, Regular,
                                      highFreqHz, highFreq);
                }
            }
        }

        #endregion

        #region Per-band config

        /// <summary>
        /// Casts the threshold to float, then clamps it to the range -200 to 200 before writing.
        /// For example, -250 is written as -200, and -20 passes through unchanged.
        /// </summary>
        public void UpdateThreshold(int band)
        {
            lock (m_fastLockObj)
            {
                if (null != TheMultiBandCompProcess)
                {
                    double threshold = m_thresholdFunctions[band].CurrentRealValue.RealValue;
                    float threshTrunc = Math.Max((float) threshold, -200.0f);
                    threshTrunc = Math.Min(threshTrunc, 200.0f);

                    TheMultiBandCompProcess.SetThreshold(band, threshTrunc);
                    Tracer.TraceEvent(TraceEventType.Verbose, 0,
                                      // ReSharper disable once UseStringInterpolation
                                      ("MultiBandCompProcessingBlock.UpdateThreshold(band={0}) called for \"{1} {2}\". " +
                                       "GUI value {3}, written DSP value threshold={4}"), band, Regularity,
                                      Regular, threshold, threshTrunc);
                }
            }
        }

        /// <summary>
        /// Clamps the ratio to the range 1.01 to 100. For example, a value of 1.0 is written as
        /// 1.01, and 150 is written as 100.
        /// </summary>
        public void UpdateRatio(int band)
        {
            lock (m_fastLockObj)
            {
                if (null != TheMultiBandCompProcess)
                {
                    double ratio = m_ratioFunctions[band].CurrentRealValue.RealValue;
                    float ratioTrunc = Math.Max((float) ratio, 1.01f);
                    ratioTrunc = Math.Min(ratioTrunc, 100.0f);

                    TheMultiBandCompProcess.SetRatio(band, ratioTrunc);
                    Tracer.TraceEvent(TraceEventType.Verbose, 0,
                                      // ReSharper disable once UseStringInterpolation
                                      ("MultiBandCompProcessingBlock.UpdateRatio(band={0}) called for \"{1} {2}\". " +
                                       "GUI value {3}, written DSP value ratio={4}"), band, Regularity, Regular,
                                      ratio, ratioTrunc);
                }
            }
        }


        /// <summary>
        /// Turns an attack time into a per-sample coefficient, 1 / (ms/1000 · rate). For example,
        /// 10 ms at 48000 is 480 samples, giving 1/480 ≈ 0.002083. The 0.001 ms floor keeps the
        /// divisor above zero: 0 ms at 48000 gives 1/0.048 ≈ 20.8.
        /// </summary>
        public void UpdateAttack(int band)
        {
            lock (m_fastLockObj)
            {
                if (null != TheMultiBandCompProcess)
                {
                    // GUI value is in ms
                    double attackMs = m_attackFunctions[band].CurrentRealValue.RealValue;
                    // Convert to coefficient. Convert attackMs to secs then * clockrate to give attack time in samples
                    // then 1/attack time in samples gives attack coefficient.
                    float attack = (float) (1 / ((Math.Max(attackMs, 0.001) / 1000) * GetSampleRate()));
                    TheMultiBandCompProcess.SetAttack(band, attack);
                    Tracer.TraceEvent(TraceEventType.Verbose, 0,
                                      // ReSharper disable once UseStringInterpolation
                                      ("MultiBandCompProcessingBlock.UpdateAttack(band={0}) called for \"{1} {2}\". " +
                                       "GUI value {3}, written DSP value attack={4}"), band, Regularity, Regular,
                                      attackMs, attack);
                }
            }
        }

        /// <summary>
        /// Uses the same conversion as UpdateAttack. For example, 200 ms at 48000 is 9600 samples,
        /// giving a coefficient of ≈ 0.000104. Longer times give smaller coefficients.
        /// </summary>
        public void UpdateRelease(int band)
        {
            lock (m_fastLockObj)
            {
                if (null != TheMultiBandCompProcess)
                {
                    // GUI value is in ms
                    double releaseMs = m_releaseFunctions[band].CurrentRealValue.RealValue;
                    // Convert to coefficient. Convert releaseMs to secs then * clockrate to give release time in samples
                    // then 1/release time in samples gives release coefficient.
                    float release = (float) (1 / ((Math.Max(releaseMs, 0.001) / 1000) * GetSampleRate()));
                    TheMultiBandCompProcess.SetRelease(band, release);
                    Tracer.TraceEvent(TraceEventType.Verbose, 0,
                                      // ReSharper disable once UseStringInterpolation
                                      ("MultiBandCompProcessingBlock.UpdateRelease(band={0}) called for \"{1} {2}\". " +
                                       "GUI value {3}, written DSP value release={4}"), band, Regularity,
                                      Regular,
                                      releaseMs, release);
                }
            }
        }

        /// <summary>
        /// Writes two knee values derived from one GUI value. Knee1 is clamped to the range 0.0001
        /// to 40. Knee2 is knee1 × 1.5, capped at 40. For example, 10 gives 10 and 15, while 30
        /// gives 30 and 40 because 45 hits the cap.
        /// </summary>
        public void UpdateKnee(int band)
        {
            lock (m_fastLockObj)
            {
                if (null != TheMultiBandCompProcess)
                {
                    double kneeDb = m_kneeFunctions[band].CurrentRealValue.RealValue;
                    float kneeDbTrunc = Math.Max((float) kneeDb, 0.0001f);
                    kneeDbTrunc = Math.Min(kneeDbTrunc, 40.0f);
                    float kneesDbTrunc = kneeDbTrunc * 1.5f;
                    // Limit upper knee to overall upper limit
                    kneesDbTrunc = Math.Min(kneesDbTrunc, 40.0f);

                    TheMultiBandCompProcess.SetKnee1(band, kneeDbTrunc);
                    TheMultiBandCompProcess.SetKnee2(band, kneesDbTrunc);
                    Tracer.TraceEvent(TraceEventType.Verbose, 0,
                                      // ReSharper disable once UseStringInterpolation
                                      ("MultiBandCompProcessingBlock.UpdateKnee(band={0}) called for \"{1} {2}\". " +
                                       "GUI value {3}, written DSP value knee1={4} knee2={5}"), band, Regularity,
                                      Regular, kneeDb, kneeDbTrunc, kneesDbTrunc);
                }
            }
        }

        /// <summary>
        /// Clamps the maximum gain reduction to the range 5 to 100. For example, a GUI value of 2
        /// is written as 5.
        /// </summary>
        public void UpdateMaxGR(int band)
        {
            lock (m_fastLockObj)
            {
                if (null != TheMultiBandCompProcess)
                {
                    double maxGain = m_maxGRFunctions[band].CurrentRealValue.RealValue;
                    float maxGainTrunc = Math.Max((float) maxGain, 5.0f);
                    maxGainTrunc = Math.Min(maxGainTrunc, 100.0f);

                    TheMultiBandCompProcess.SetMaxGR(band, maxGainTrunc);
                    Tracer.TraceEvent(TraceEventType.Verbose, 0,
                                      // ReSharper disable once UseStringInterpolation
                                      ("MultiBandCompProcessingBlock.UpdateMaxGR(band={0}) called for \"{1} {2}\". " +
                                       "GUI value {3}, written DSP value maxGR={4}"), band, Regularity, Regular,
                                      maxGain, maxGainTrunc);
                }
            }
        }

        /// <summary>
        /// Clamps the dB value to the range -50 to 50, then converts it to a linear factor with
        /// 10^(dB/20). For example, 0 dB gives 1.0, 6 dB gives ≈ 1.995, and -6 dB gives ≈ 0.501.
        /// </summary>
        public void UpdateMakeUp(int band)
        {
            lock (m_fastLockObj)
            {
                if (null != TheMultiBandCompProcess)
                {
                    double gainDb = m_makeUpFunctions[band].CurrentRealValue.RealValue;
                    float gainDbTrunc = Math.Max((float) gainDb, -50.0f);
                    gainDbTrunc = Math.Min(gainDbTrunc, 50.0f);

                    // Convert from dB to linear gain.
                    gainDbTrunc = (float) Math.Pow(10.0, gainDbTrunc / 20.0);
                    TheMultiBandCompProcess.SetMakeUp(band, gainDbTrunc);
                    Tracer.TraceEvent(TraceEventType.Verbose, 0,
                                      // ReSharper disable once UseStringInterpolation
                                      ("MultiBandCompProcessingBlock.UpdateMakeUp(band={0}) called for \"{1} {2}\". " +
                                       "GUI value {3}, written DSP value makeUp={4}"), band, Regularity, Regular,
                                      gainDb, gainDbTrunc);
                }
            }
        }

        #endregion

        #region "Common" config

        /// <summary>
        /// Copies the on/off state of the external key function straight to the process, with no
        /// conversion.
        /// </summary>
        public void UpdateUseExternalKey()
        {
            lock (m_fastLockObj)
            {
                if (null != TheMultiBandCompProcess)
                {
                    bool useExternalKey = m_externalKeyFunction.CurrentBoolValue.BoolValue;

                    TheMultiBandCompProcess.UseExternalKey = useExternalKey;
                    Tracer.TraceEvent(TraceEventType.Verbose, 0,
                                      "UpdateUseExternalKey({0}) called for \"{1} {2}\"",
                                      useExternalKey, Regularity, Regular);
                }
            }
        }

        /// <summary>
        /// Passes the selected enum value (PreFilter, Low, Mid or High) straight to the process.
        /// </summary>
        public void UpdateSoloSource()
        {
            lock (m_fastLockObj)
            {
                if (null != TheMultiBandCompProcess)
                {
                    MultiBandCompSoloSource source = m_soloSourceFunction.CurrentEnumValue.EnumValue;
                    TheMultiBandCompProcess.SetSoloSource(source);
                    Tracer.TraceEvent(TraceEventType.Verbose, 0,
                                      // ReSharper disable once UseStringInterpolation
                                      ("UpdateSoloSource called for \"{0} {1}\". " +
                                       "Set source to {2}"), Regularity, Regular, source);
                }
            }
        }

        #endregion

        #endregion

        #region IProcessBlockEvents

        /// <summary>
        /// Stays null until UpdateSoloBusFeed is first called. DisableAssigner dereferences it, so
        /// it depends on that call having happened first.
        /// </summary>
        private SoloBusToFeed m_soloBusToFeed;

        void ISoloBusFeedEvents.UpdateSoloBusFeed(SoloBusToFeed soloBus)
        {
            m_soloBusToFeed = soloBus; // Remember this for DisableAssigner()
            // Null-conditional: if the momentary solo function is not set, the switch state is not
            // rechecked.
            m_momentarySoloFunction?.CheckSwitchEnabledState();
        }

        /// <summary>
        /// Returns true when the remembered solo bus feed reports that it feeds the given
        /// regularity and regular.
        /// </summary>
        bool IProcessBlockEvents.DisableAssigner(AssignerRegularity regularity, int regular)
        {
            return m_soloBusToFeed.FeedsSoloBus(regularity, regular);
        }

        /// <summary>
        /// Returns the process's slot for output 1, or null when no process is allocated. The slot
        /// is read under the lock so the process cannot be freed mid-read.
        /// </summary>
        int? IProcessBlockEvents.GetOutputSlot()
        {
            int? slot = null;
            lock (m_fastLockObj)
            {
                if (null != TheMultiBandCompProcess)
                    slot = TheMultiBandCompProcess.GetOutputSlot(1);
            }
            return slot;
        }

        /// <summary>
        /// Rechecks the momentary solo switch when the DSP process changes, as UpdateSoloBusFeed
        /// does.
        /// </summary>
        void IProcessBlockEvents.DspProcessChanged()
        {
            m_momentarySoloFunction?.CheckSwitchEnabledState();
        }

        /// <summary>
        /// This block supplies no panner gains and no port-label format; both members return null.
        /// </summary>
        IPannerGains IProcessBlockEvents.GetPanners()
        {
            return null;
        }

        FormatComponent IProcessBlockEvents.FormatForPortLabels
        {
            get { return null; }
        }

        #endregion
    }
}
