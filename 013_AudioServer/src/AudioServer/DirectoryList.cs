/*
 * A six-band parametric EQ processing block with a high-pass band, four shaping bands and a
 * low-pass band. The constructor builds one TemplateHelper per band from parallel static tables
 * indexed by band number. It then registers a group-aware function, an EQ function with a six-band
 * FFT overlay, an input switch and a reset function. DisposeMenu takes a Parametric6EqProcess from
 * AddCommand.Parametric6Eqs, and SaveFunction gives it back and clears the reference. Both run
 * under the same cancelList lock. SaveFunction tolerates a null process, so it may run without a
 * prior allocation.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    internal class DirectoryList : PluginProvider, IconAttribute
    {
        /// <summary>
        /// This is passed to the base constructor as the band count. The loop below uses a literal
        /// 6, and every per-band array has six entries, so all of these must change together.
        /// </summary>
        public const int firstNameAndreasonCount = 6;
        /// <summary>
        /// Bands 2 and 3 share this list through bandModes. Only the Notch entry passes true in the
        /// first of the two trailing flags.
        /// </summary>
        private static readonly List<TeltanexService> midBandModes = new List<TeltanexService> { new TeltanexService("ConstantQ", new string[] { "ConQ", "Constant Q" }, new List<BiquadMode> { BiquadMode.ConstQParametric }, 0.4d, 20.4d, null, null, false, false), new TeltanexService("Parametric", new string[] { "Leg", "Legacy" }, new List<BiquadMode> { BiquadMode.Parametric }, 0.4d, 20.4d, null, null, false, false), new TeltanexService("Notch", new string[] { "Ntch", "Notch" }, new List<BiquadMode> { BiquadMode.Notch }, 0.1d, 20.4d, null, null, true, false) };
        /// <summary>
        /// These are the mode choices for band 1: low shelf, constant Q or parametric.
        /// </summary>
        private static readonly List<TeltanexService> lowBandModes = new List<TeltanexService> { new TeltanexService("LowShelve", new string[] { "LShf", "Low Shelf" }, new List<BiquadMode> { BiquadMode.LowShelve }, 0.5d, 1.5d, null, null, false, false), new TeltanexService("ConstantQ", new string[] { "ConQ", "Constant Q" }, new List<BiquadMode> { BiquadMode.ConstQParametric }, 0.4d, 20.4d, null, null, false, false), new TeltanexService("Parametric", new string[] { "Leg", "Legacy" }, new List<BiquadMode> { BiquadMode.Parametric }, 0.4d, 20.4d, null, null, false, false) };
        /// <summary>
        /// These are the mode choices for band 4, mirroring the low band with a high shelf in place
        /// of the low shelf.
        /// </summary>
        private static readonly List<TeltanexService> highBandModes = new List<TeltanexService> { new TeltanexService("HighShelve", new string[] { "HShf", "High Shelf" }, new List<BiquadMode> { BiquadMode.HighShelve }, 0.5d, 1.5d, null, null, false, false), new TeltanexService("ConstantQ", new string[] { "ConQ", "Constant Q" }, new List<BiquadMode> { BiquadMode.ConstQParametric }, 0.4d, 20.4d, null, null, false, false), new TeltanexService("Parametric", new string[] { "Leg", "Legacy" }, new List<BiquadMode> { BiquadMode.Parametric }, 0.4d, 20.4d, null, null, false, false) };
        /// <summary>
        /// The high-pass band offers a second-order (12 dB/oct) or a first-order (6 dB/oct) filter.
        /// Both entries pass zeros where the other lists pass numeric ranges.
        /// </summary>
        private static readonly List<TeltanexService> highPassModes = new List<TeltanexService> { new TeltanexService("HighPass12dB", new string[] { "HP12", "HPF 12dB", "High Pass 12dB/oct" }, new List<BiquadMode> { BiquadMode.SecondOrderHpf }, 0, 0, null, null, false, false), new TeltanexService("HighPass6dB", new string[] { "HP6", "HPF 6dB", "High Pass 6dB/oct" }, new List<BiquadMode> { BiquadMode.FirstOrderHpf }, 0, 0, null, null, false, false) };
        private static readonly List<TeltanexService> lowPassModes = new List<TeltanexService> { new TeltanexService("LowPass12dB", new string[] { "LP12", "LPF 12dB", "Low Pass 12dB/oct" }, new List<BiquadMode> { BiquadMode.SecondOrderLpf }, 0, 0, null, null, false, false), new TeltanexService("LowPass6dB", new string[] { "LP6", "LPF 6dB", "Low Pass 6dB/oct" }, new List<BiquadMode> { BiquadMode.FirstOrderLpf }, 0, 0, null, null, false, false) };
        /// <summary>
        /// The index is the band number, so index 0 is HPF, 1 to 4 are the numbered bands and 5 is
        /// LPF, matching bandNames. The same midBandModes object fills slots 2 and 3.
        /// </summary>
        private static readonly List<TeltanexService>[] bandModes = new List<TeltanexService>[]
        {
            highPassModes,
            lowBandModes,
            midBandModes,
            midBandModes,
            highBandModes,
            lowPassModes
        };

        private static readonly string[] bandNames = new string[] { "HPF", "1", "2", "3", "4", "LPF" };
        /// <summary>
        /// Every band gets the same 20 Hz to 20 kHz range.
        /// </summary>
        private static readonly double[] minFrequencies = new double[] { 20d, 20d, 20d, 20d, 20d, 20d };
        private static readonly double[] maxFrequencies = new double[] { 20000d, 20000d, 20000d, 20000d, 20000d, 20000d };
        /// <summary>
        /// The filter bands take defaults derived from the range edges by ProcessingBlockUtils. The
        /// middle bands default to 200, 400, 3000 and 5000 Hz.
        /// </summary>
        private static readonly double[] defaultFrequencies = new double[] { ProcessingBlockUtils.GetLowFlatFreq(20d), 200, 400, 3000, 5000, ProcessingBlockUtils.GetHighFlatFreq(20000d) };
        private static readonly double[] defaultQs = new double[] { 0.4d, 0.4d, 0.4d, 0.4d, 0.4d, 0.4d };
        /// <summary>
        /// Only index 0 is true here, and only index 5 in lowPassBands. Both arrays are read only
        /// in the filter branch of the constructor.
        /// </summary>
        private static readonly bool[] highPassBands = new bool[] { true, false, false, false, false, false };
        private static readonly bool[] lowPassBands = new bool[] { false, false, false, false, false, true };
        private readonly FunctionEventArgs eqFunction;

        public DirectoryList(AssignerRegularity regularity, int regular, AutoSection autoSection, LedColourType ledColour = LedColourType.Blue)
           : base(firstNameAndreasonCount, regularity, regular, autoSection, ledColour, false)
        {
            for (var band = 0; band < 6; band++)
            {
                // Bands 0 and 5 are the filters. They pass 1/√2 (about 0.7071) where the middle
                // bands pass 1, and they use a different flag set.
                if (band == 0 || band == 5)
                {
                    logInstanceAndreasonCount[band] = new TemplateHelper(band, this, regularity, regular,
                        "Parametric6EQ",
                        bandNames[band], defaultFrequencies[band], bandModes[band],
                        minFrequencies[band],
                        maxFrequencies[band], defaultQs[band], 1 / Math.Sqrt(2),
                        false, true, false, true, false, highPassBands[band], lowPassBands[band], null, 0, false);
                }
                else
                {
                    logInstanceAndreasonCount[band] = new TemplateHelper(band, this, regularity, regular,
                        "Parametric6EQ",
                        bandNames[band], defaultFrequencies[band], bandModes[band],
                        minFrequencies[band],
                        maxFrequencies[band], defaultQs[band], 1,
                        true, true, true, true, false, false, false, null, 0, false);
                }
            }

            // This call comes first because the next statement passes GroupingAwareFunction into
            // the EQ function.
            AddGroupAwareFunction();
            this.eqFunction = new FunctionEventArgs("Parametric6EQ", regularity, regular, this,
                GroupingAwareFunction, FftOverlayControllerType.Eq6, autoSection);

            SelectDrive("Parametric6EQIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            // This must follow the eqFunction assignment, since it reads
            // eqFunction.SelectIntercancellingFunction. Running it earlier would throw a
            // NullReferenceException.
            AddExcludingResetFunction("Parametric6EQReset", new[] { this.eqFunction.SelectIntercancellingFunction });
        }

        /// <summary>
        /// This returns the block itself, because it is a BitmapSettings through its base type.
        /// </summary>
        public BitmapSettings CheckToolbox()
        {
            return this;
        }

        public FunctionEventArgs QuoteVector()
        {
            return eqFunction;
        }

        protected override void DisposeMenu()
        {
            // The lock is shared with SaveFunction, so allocation and release of the process never
            // interleave.
            lock (cancelList)
            {
                // A process is taken from the six-band pool and stored before NavigateOptions
                // runs.
                this.QuoteImage = AddCommand.Parametric6Eqs.Allocate();
                NavigateOptions();
            }
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                // The null check covers the case where nothing was allocated or the process was
                // already released, so nothing is returned to the pool.
                if (this.QuoteImage != null)
                {
                    // Only a Parametric6EqProcess goes back to the pool. Any other type is logged
                    // as an error and is not freed.
                    if (this.QuoteImage is Parametric6EqProcess biquadProcess)
                    {
                        AddCommand.Parametric6Eqs.Free(biquadProcess);
                    }
                    else
                    {
                        PluginProvider.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Parametric6EqProcessingBlock: Incorrect type of BiquadProcess {0}", this.QuoteImage.GetType());
                    }
                }
                // The reference is cleared in every case, so a repeated call does nothing.
                this.QuoteImage = null;
            }
        }
    }
}
