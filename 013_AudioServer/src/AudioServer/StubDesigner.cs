/*
 * A ten-band parametric EQ processing block with a high-pass band, eight shaping bands and a
 * low-pass band. The constructor loops over firstNameAndreasonCount and builds one TemplateHelper
 * per band from static tables indexed by band number. It registers a group-aware function, an EQ
 * function with a ten-band FFT overlay, an input switch and a reset function tied to the EQ
 * function. DisposeMenu takes a Parametric10EqProcess from AddCommand.Parametric10Eqs under the
 * cancelList lock. SaveFunction returns it under the same lock and nulls the reference, even if
 * nothing was allocated.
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
    internal class StubDesigner : PluginProvider, IconAttribute
    {
        /// <summary>
        /// This is both the base constructor's band count and the loop bound. Every per-band array
        /// must hold exactly this many entries, or indexing throws.
        /// </summary>
        public const int firstNameAndreasonCount = 10;
        /// <summary>
        /// Bands 2 to 7 all share this one list. Only the Notch entry sets the first trailing flag.
        /// </summary>
        private static readonly List<TeltanexService> midBandModes = new List<TeltanexService> { new TeltanexService("ConstantQ", new string[] { "ConQ", "Constant Q" }, new List<BiquadMode> { BiquadMode.ConstQParametric }, 0.4d, 20.4d, null, null, false, false), new TeltanexService("Parametric", new string[] { "Leg", "Legacy" }, new List<BiquadMode> { BiquadMode.Parametric }, 0.4d, 20.4d, null, null, false, false), new TeltanexService("Notch", new string[] { "Ntch", "Notch" }, new List<BiquadMode> { BiquadMode.Notch }, 0.1d, 20.4d, null, null, true, false) };
        /// <summary>
        /// These are the mode choices for band 1: low shelf, constant Q or parametric.
        /// </summary>
        private static readonly List<TeltanexService> lowBandModes = new List<TeltanexService> { new TeltanexService("LowShelve", new string[] { "LShf", "Low Shelf" }, new List<BiquadMode> { BiquadMode.LowShelve }, 0.5d, 1.5d, null, null, false, false), new TeltanexService("ConstantQ", new string[] { "ConQ", "Constant Q" }, new List<BiquadMode> { BiquadMode.ConstQParametric }, 0.4d, 20.4d, null, null, false, false), new TeltanexService("Parametric", new string[] { "Leg", "Legacy" }, new List<BiquadMode> { BiquadMode.Parametric }, 0.4d, 20.4d, null, null, false, false) };
        /// <summary>
        /// These are the mode choices for band 8, with a high shelf in place of the low shelf.
        /// </summary>
        private static readonly List<TeltanexService> highBandModes = new List<TeltanexService> { new TeltanexService("HighShelve", new string[] { "HShf", "High Shelf" }, new List<BiquadMode> { BiquadMode.HighShelve }, 0.5d, 1.5d, null, null, false, false), new TeltanexService("ConstantQ", new string[] { "ConQ", "Constant Q" }, new List<BiquadMode> { BiquadMode.ConstQParametric }, 0.4d, 20.4d, null, null, false, false), new TeltanexService("Parametric", new string[] { "Leg", "Legacy" }, new List<BiquadMode> { BiquadMode.Parametric }, 0.4d, 20.4d, null, null, false, false) };
        /// <summary>
        /// The high-pass band offers a 12 dB/oct second-order or a 6 dB/oct first-order filter,
        /// with zeros for the numeric range.
        /// </summary>
        private static readonly List<TeltanexService> highPassModes = new List<TeltanexService> { new TeltanexService("HighPass12dB", new string[] { "HP12", "HPF 12dB", "High Pass 12dB/oct" }, new List<BiquadMode> { BiquadMode.SecondOrderHpf }, 0, 0, null, null, false, false), new TeltanexService("HighPass6dB", new string[] { "HP6", "HPF 6dB", "High Pass 6dB/oct" }, new List<BiquadMode> { BiquadMode.FirstOrderHpf }, 0, 0, null, null, false, false) };
        private static readonly List<TeltanexService> lowPassModes = new List<TeltanexService> { new TeltanexService("LowPass12dB", new string[] { "LP12", "LPF 12dB", "Low Pass 12dB/oct" }, new List<BiquadMode> { BiquadMode.SecondOrderLpf }, 0, 0, null, null, false, false), new TeltanexService("LowPass6dB", new string[] { "LP6", "LPF 6dB", "Low Pass 6dB/oct" }, new List<BiquadMode> { BiquadMode.FirstOrderLpf }, 0, 0, null, null, false, false) };
        /// <summary>
        /// The index is the band number: 0 is HPF, 1 is the low band, 2 to 7 are the six slots
        /// holding the same midBandModes object, 8 is the high band and 9 is LPF.
        /// </summary>
        private static readonly List<TeltanexService>[] bandModes = new List<TeltanexService>[]
        {
            highPassModes,
            lowBandModes,
            midBandModes,
            midBandModes,
            midBandModes,
            midBandModes,
            midBandModes,
            midBandModes,
            highBandModes,
            lowPassModes
        };

        /// <summary>
        /// These are the labels for bands 0 to 9, where the filters are named and the middle bands
        /// are numbered 1 to 8.
        /// </summary>
        private static readonly string[] bandNames = new string[] { "HPF", "1", "2", "3", "4", "5", "6", "7", "8", "LPF" };
        /// <summary>
        /// Each of the ten bands spans 20 Hz to 20 kHz.
        /// </summary>
        private static readonly double[] minFrequencies = new double[] { 20d, 20d, 20d, 20d, 20d, 20d, 20d, 20d, 20d, 20d };
        private static readonly double[] maxFrequencies = new double[] { 20000d, 20000d, 20000d, 20000d, 20000d, 20000d, 20000d, 20000d, 20000d, 20000d };
        /// <summary>
        /// The filter bands derive their defaults from the range edges. The middle bands run 100,
        /// 200, 400, 500, 1000, 3000, 5000 and 10000 Hz, so band 1 is 100 Hz and band 8 is 10 kHz.
        /// </summary>
        private static readonly double[] defaultFrequencies = new double[] { ProcessingBlockUtils.GetLowFlatFreq(20d), 100d, 200, 400, 500, 1000, 3000, 5000, 10000, ProcessingBlockUtils.GetHighFlatFreq(20000d) };
        private static readonly double[] defaultQs = new double[] { 0.4d, 0.4d, 0.4d, 0.4d, 0.4d, 0.4d, 0.4d, 0.4d, 0.4d, 0.4d };
        /// <summary>
        /// Only index 0 is true here, and only index 9 in lowPassBands. These flags reach
        /// TemplateHelper only in the filter branch.
        /// </summary>
        private static readonly bool[] highPassBands = new bool[] { true, false, false, false, false, false, false, false, false, false };
        private static readonly bool[] lowPassBands = new bool[] { false, false, false, false, false, false, false, false, false, true };
        private readonly FunctionEventArgs eqFunction;

        public StubDesigner(AssignerRegularity regularity, int regular, AutoSection autoSection, LedColourType ledColour = LedColourType.Blue)
           : base(firstNameAndreasonCount, regularity, regular, autoSection, ledColour, false)
        {
            for (var band = 0; band < firstNameAndreasonCount; band++)
            {
                // Bands 0 and 9 are the filters. They pass 1/√2 (about 0.7071) where the other
                // bands pass 1, and they get a different flag set. For example, band 5 takes the
                // else branch with 1000 Hz and midBandModes.
                if (band == 0 || band == 9)
                {
                    logInstanceAndreasonCount[band] = new TemplateHelper(band, this, regularity, regular,
                        "ParametricEQ",
                        bandNames[band], defaultFrequencies[band], bandModes[band],
                        minFrequencies[band],
                        maxFrequencies[band], defaultQs[band], 1 / Math.Sqrt(2),
                        false, true, false, true, false, highPassBands[band], lowPassBands[band], null, 0, false);
                }
                else
                {
                    logInstanceAndreasonCount[band] = new TemplateHelper(band, this, regularity, regular,
                        "ParametricEQ",
                        bandNames[band], defaultFrequencies[band], bandModes[band],
                        minFrequencies[band],
                        maxFrequencies[band], defaultQs[band], 1,
                        true, true, true, true, false, false, false, null, 0, false);
                }
            }

            // This runs before the EQ function is built, because that function receives
            // GroupingAwareFunction.
            AddGroupAwareFunction();
            this.eqFunction = new FunctionEventArgs("ParametricEQ", regularity, regular, this,
                GroupingAwareFunction, FftOverlayControllerType.Eq10, autoSection);

            // The input switch uses the FX-in legends.
            SelectDrive("ParametricEQIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            // The reset function is built from the EQ function's intercancelling function, so
            // eqFunction must already be assigned.
            AddExcludingResetFunction("ParametricEQReset", new[] { this.eqFunction.SelectIntercancellingFunction });
        }

        /// <summary>
        /// This returns the block itself as its BitmapSettings.
        /// </summary>
        public BitmapSettings CheckToolbox()
        {
            return this;
        }

        /// <summary>
        /// This returns the EQ function created in the constructor.
        /// </summary>
        public FunctionEventArgs QuoteVector()
        {
            return eqFunction;
        }

        protected override void DisposeMenu()
        {
            // The lock is shared with SaveFunction, so allocation and release of the process never
            // overlap.
            lock (cancelList)
            {
                // A process is taken from the ten-band pool, which is separate from the six-band
                // pool, before NavigateOptions runs.
                this.QuoteImage = AddCommand.Parametric10Eqs.Allocate();
                NavigateOptions();
            }
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                // If nothing was allocated or the process was already released, there is nothing
                // to return.
                if (this.QuoteImage != null)
                {
                    // Only a Parametric10EqProcess is freed back to its pool. Any other type is
                    // logged as an error and left unfreed.
                    if (this.QuoteImage is Parametric10EqProcess biquadProcess)
                    {
                        AddCommand.Parametric10Eqs.Free(biquadProcess);
                    }
                    else
                    {
                        PluginProvider.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Parametric10EqProcessingBlock: Incorrect type of BiquadProcess {0}", this.QuoteImage.GetType());
                    }
                }
                // The reference is cleared in every case, so a second call is harmless.
                this.QuoteImage = null;
            }
        }
    }
}
