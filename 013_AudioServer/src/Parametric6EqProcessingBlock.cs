/*
 * Builds a six-band parametric EQ on the biquad processing base. Band 0 is a high-pass and band 5
 * a low-pass; bands 1 and 4 choose a shelf or a bell shape, and bands 2 and 3 a bell or a notch.
 * The constructor creates each EqBand from per-index static tables, then adds a group-aware
 * function, an enable function, an in switch and a reset function. The DSP process is taken from
 * the engine's Parametric6Eqs pool in SetBiquadProcess and returned to it in CleanBiquadState,
 * both under m_hardwareLock.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Utils.Assigner;
using PRIRORA.AudioServer.AudioUtilsLib;namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.DisplayUtils;

    using BiquadMode = PRIRORA.AudioServer.ProcessingBlockLib.BiquadMode;

    internal class Parametric6EqProcessingBlock : BiquadProcessingBlock, IEqProcessingBlock
    {
        /// <summary>
        /// This band count is passed to the base and bounds the constructor's loop, and every
        /// per-band table below has exactly this many entries.
        /// </summary>
        public const int k_MaxBands = 6;

        /// <summary>
        /// These are the allowed Q ranges per filter shape: shelves run from 0.5 to 1.5, bells from
        /// 0.4 to BellMaxQ, and notches from 0.1 to 20.4.
        /// </summary>
        private const double ShelfMinQ = 0.5;
        private const double ShelfMaxQ = 1.5;
        private const double BellMinQ = 0.4;
        private const double NotchMinQ = 0.1;
        private const double NotchMaxQ = 20.4;

        /// <summary>
        /// Holds the bell and notch choices for the two middle bands. BellMaxQ is a const, so it
        /// can be used here even though it is declared further down.
        /// </summary>
        private static readonly List<EqFilterType> s_midBandTypes = new List<EqFilterType>
                                                                            {
                                                                                new EqFilterType(
                                                                                    "ConstantQ", 
                                                                                    new[] { "ConQ", "Constant Q" }, 
                                                                                    new List<BiquadMode> { BiquadMode.ConstQParametric }, 
                                                                                    BellMinQ, 
                                                                                    BellMaxQ),
                                                                                new EqFilterType(
                                                                                    "Parametric", 
                                                                                    new[] { "Leg", "Legacy" }, 
                                                                                    new List<BiquadMode> { BiquadMode.Parametric }, 
                                                                                    BellMinQ, 
                                                                                    BellMaxQ),
                                                                                new EqFilterType(
                                                                                    "Notch", 
                                                                                    new[] { "Ntch", "Notch" }, 
                                                                                    new List<BiquadMode> { BiquadMode.Notch }, 
                                                                                    NotchMinQ, 
                                                                                    NotchMaxQ, 
                                                                                    isCut: true)
                                                                            };

        /// <summary>
        /// The low band offers a low shelf plus the two bell shapes, and the high band list below
        /// mirrors it with a high shelf.
        /// </summary>
        private static readonly List<EqFilterType> s_lowBandTypes = new List<EqFilterType>
                                                                    {
                                                                        new EqFilterType("LowShelve", new[] { "LShf", "Low Shelf" }, new List<BiquadMode> { BiquadMode.LowShelve }, ShelfMinQ, ShelfMaxQ),
                                                                        new EqFilterType("ConstantQ", new[] { "ConQ", "Constant Q" }, new List<BiquadMode> { BiquadMode.ConstQParametric }, BellMinQ, BellMaxQ),
                                                                        new EqFilterType("Parametric", new[] { "Leg", "Legacy" }, new List<BiquadMode> { BiquadMode.Parametric }, BellMinQ, BellMaxQ)
                                                                    };

        private static readonly List<EqFilterType> s_highBandTypes = new List<EqFilterType>
                                                                                    {
                                                                                        new EqFilterType("HighShelve", new[] { "HShf", "High Shelf" }, new List<BiquadMode> { BiquadMode.HighShelve }, ShelfMinQ, ShelfMaxQ),
                                                                                        new EqFilterType("ConstantQ", new[] { "ConQ", "Constant Q" }, new List<BiquadMode> { BiquadMode.ConstQParametric }, BellMinQ, BellMaxQ),
                                                                                        new EqFilterType("Parametric", new[] { "Leg", "Legacy" }, new List<BiquadMode> { BiquadMode.Parametric }, BellMinQ, BellMaxQ)
                                                                                    };

        /// <summary>
        /// The pass filters offer 12 dB and 6 dB per octave slopes, each mapped to a single biquad
        /// mode, with a Q range of 0 to 0 for both.
        /// </summary>
        private static readonly List<EqFilterType> s_hpfTypes = new List<EqFilterType>
                                                                                {
                                                                                    new EqFilterType("HighPass12dB", new[] { "HP12", "HPF 12dB", "High Pass 12dB/oct" }, new List<BiquadMode> { BiquadMode.SecondOrderHpf }, 0, 0),
                                                                                    new EqFilterType("HighPass6dB", new[] { "HP6", "HPF 6dB", "High Pass 6dB/oct" }, new List<BiquadMode> { BiquadMode.FirstOrderHpf }, 0, 0)
                                                                                };

        private static readonly List<EqFilterType> s_lpfTypes = new List<EqFilterType>
                                                                                 {
                                                                                     new EqFilterType("LowPass12dB", new[] { "LP12", "LPF 12dB", "Low Pass 12dB/oct" }, new List<BiquadMode> { BiquadMode.SecondOrderLpf }, 0, 0),
                                                                                     new EqFilterType("LowPass6dB", new[] { "LP6", "LPF 6dB", "Low Pass 6dB/oct" }, new List<BiquadMode> { BiquadMode.FirstOrderLpf }, 0, 0)
                                                                                 };

        /// <summary>
        /// This array is indexed by band number, and entries 2 and 3 share the same list instance.
        /// The lists above are static readonly and are initialised in textual order, so they must
        /// stay declared before this array or it would hold nulls.
        /// </summary>
        private static readonly List<EqFilterType>[] s_bandFilterTypes =
            {
                s_hpfTypes,
                s_lowBandTypes,
                s_midBandTypes, 
                s_midBandTypes, 
                s_highBandTypes,
                s_lpfTypes
            };

        /// <summary>
        /// There is one legend per band: the two filter bands are HPF and LPF, and the four bands
        /// between them are numbered 1 to 4.
        /// </summary>
        private static readonly string[] s_bandLegends = { "HPF", "1", "2", "3", "4", "LPF" };
        private const double DefaultQ = 0.4;
        /// <summary>
        /// Every band spans 20 to 20,000.
        /// </summary>
        private static readonly double[] s_minFreqs = { 20, 20, 20, 20, 20, 20 };
        private static readonly double[] s_maxFreqs = { 20 * 1000.0, 20 * 1000.0, 20 * 1000.0, 20 * 1000.0, 20 * 1000.0, 20 * 1000.0 };
        private const double MaxQ = 20.4;
        /// <summary>
        /// Bands 1 to 4 default to 200, 400, 3000 and 5000, while the filter bands take
        /// ProcessingBlockUtils values derived from the outer limits. This initializer reads
        /// s_minFreqs and s_maxFreqs, so those must stay declared above it.
        /// </summary>
        private static readonly double[] s_defaultFreqs =
            {
                ProcessingBlockUtils.GetLowFlatFreq(s_minFreqs[0]),
                200, 400, 3000,
                5000,
                ProcessingBlockUtils.GetHighFlatFreq(s_maxFreqs[5])
            };
        /// <summary>
        /// All six bands start at DefaultQ, which is 0.4 and also the bell minimum.
        /// </summary>
        private static readonly double[] s_defaultQs = { DefaultQ, DefaultQ, DefaultQ, DefaultQ, DefaultQ, DefaultQ };
        private const double BellMaxQ = 20.4;
        /// <summary>
        /// This table is only read for the two filter bands, so in effect band 0 gets true and band
        /// 5 gets false; bands 1 to 4 pass false directly.
        /// </summary>
        private static readonly bool[] s_defaultToClean = { true, false, false, false, false, false };

        /// <summary>
        /// This table is likewise only read for bands 0 and 5, which gives band 5 true; the other
        /// bands pass false directly.
        /// </summary>
        private static readonly bool[] s_eqIsUnclean = { false, false, false, false, false, true };

        /// <summary>
        /// The enable function is built in the constructor and handed out by GetOnOffSw, and its
        /// IntercancellingFunction is given to the reset function.
        /// </summary>
        private readonly ParametricEqEnableFunction m_parametricEq6EnableFunction;

        #region Constructors and Destructor

        /// <summary>
        /// ledColour defaults to LedColourCircle when callers omit it.
        /// </summary>
        public Parametric6EqProcessingBlock(
            AssignerRegularity surface,
            int backGroup,
            AutoSection autoSection,
            LedColourType ledColour = LedColourType.LedColourCircle)
            : base(k_MaxBands, surface, backGroup, autoSection, ledColour, false)
        {
            for (int i = 0; i < k_MaxBands; i++)
            {
                // Indexes 0 and 5 are the high-pass and low-pass bands. They get 1/√2 (about
                // 0.707) where the other bands get 1, false where the others get true, and no Fs
                // slider.
                if (i == 0 || i == 5)
                {
                    m_bands[i] = new EqBand(
                        i,
                        this,
                        surface,
                        backGroup,
                        "Parametric6EQ",
                        s_bandLegends[i],
                        s_defaultFreqs[i],
                        s_bandFilterTypes[i],
                        s_minFreqs[i],
                        s_maxFreqs[i],
                        s_defaultQs[i],
                        1 / Math.Sqrt(2),
                        false,
                        defaultToUnity: true,
                        hasFsSlider: false,
                        hasQSlider: true,
                        hasOptoCB: false,
                        defaultToClean: s_defaultToClean[i],
                        eqIsUnclean: s_eqIsUnclean[i],
                        eqFftFreq: null,
                        maxEqFftBin: 0,
                        isDefaultEq: false);
                }
                else
                {
                    // Bands 1 to 4 take their Fs slider and clean flags from literal values rather
                    // than from the per-band tables.
                    m_bands[i] = new EqBand(
                        i,
                        this,
                        surface,
                        backGroup,
                        "Parametric6EQ",
                        s_bandLegends[i],
                        s_defaultFreqs[i],
                        s_bandFilterTypes[i],
                        s_minFreqs[i],
                        s_maxFreqs[i],
                        s_defaultQs[i],
                        1,
                        true,
                        defaultToUnity: true,
                        hasFsSlider: true,
                        hasQSlider: true,
                        hasOptoCB: false,
                        defaultToClean: false,
                        eqIsUnclean: false,
                        eqFftFreq: null,
                        maxEqFftBin: 0,
                        isDefaultEq: false);
                }
            }

            // This is called before the enable function is built, and the enable function takes
            // m_groupingAwareFunction as an argument.
            AddGroupAwareFunction();

            this.m_parametricEq6EnableFunction = new ParametricEqEnableFunction(
                "Parametric6EQ",
                surface,
                backGroup,
                this,
                m_groupingAwareFunction,
                FftOverlayControllerType.ParametricEq, autoSection);

            // Adds the EQ in switch, labelled with the standard effects-in legends.
            AddMonitorSw("Parametric6EQIn", true, ProcessingBlockSwitches.Eq.InSwitch, StandardLegends.FxInLegends);

            // The reset function gets the enable function's IntercancellingFunction as its one
            // listed entry, so the enable function must already exist at this point.
            AddExcludingResetFunction("Parametric6EQReset", new[] { this.m_parametricEq6EnableFunction.IntercancellingFunction, });
        }

        #endregion Constructors and Destructor

        #region Methods

        /// <summary>
        /// Gets this processing block. This can be used for cloning chains of Process Blocks on a strip.
        /// </summary>
        /// <returns>
        /// This process block.
        /// </returns>
        public IStripProcessingBlock Clone()
        {
            // Returns the same instance rather than a copy, so any chain built from the result
            // shares this block's bands and state.
            return this;
        }

        /// <summary>
        /// Gets the EQ on/off function.
        /// </summary>
        public ParametricEqEnableFunction GetOnOffSw()
        {
            return this.m_parametricEq6EnableFunction;
        }

        /// <summary>
        /// Called by the base's HardwareClean to initialise the processing state.
        /// </summary>
        protected override void SetBiquadProcess()
        {
            // Allocation and parameter set-up happen under one lock, so code that holds
            // m_hardwareLock never sees a process that is allocated but not yet initialised.
            lock (m_hardwareLock)
            {
                this.m_biquadProcess = DspEngine.AddCommand.Parametric6Eqs.Allocate();

                InitializeBiquadParameters();
            }
        }

        /// <summary>
        /// Called by the base's clean routine to clean the biquad state.
        /// </summary>
        protected override void CleanBiquadState()
        {
            lock (m_hardwareLock)
            {
                // There is nothing to free if the process was never allocated or has already been
                // cleaned.
                if (this.m_biquadProcess != null)
                {
                    // Only a Parametric6EqProcess goes back to the Parametric6Eqs pool; any other
                    // type is traced as an error and is not freed.
                    if (this.m_biquadProcess is Parametric6EqProcess parametric6EqProcess)
                    {
                        DspEngine.AddCommand.Parametric6Eqs.Free(parametric6EqProcess);
                    }
                    else
                    {
                        Tracer.TraceEvent(TraceEventType.Error, 0, "Parametric6EqProcessingBlock: Incorrect type of BiquadProcess {0}", this.m_biquadProcess.GetType());
                    }
                }

                // The field is cleared in every case, so a repeated clean does nothing and the
                // next SetBiquadProcess allocates afresh.
                this.m_biquadProcess = null;
            }
        }
        #endregion Methods
    }
}
