/*
 * Exposes an all-pass filter as a processing block with one section, available in first-order or
 * second-order form. The static constructor builds the shared mode list before any instance
 * exists. The instance constructor passes that list and the frequency and Q limits to the helper
 * for section 0, then adds the In switch, a reset function and a polarity selection. DisposeMenu
 * takes a process from the shared all-pass pool, and SaveFunction hands it back. Both run under
 * the same lock on cancelList, so taking and returning a process never overlap.
 */
using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Diagnostics;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    /// <summary>
    /// A class to implement the DSP function block allpass.
    /// </summary>
    internal class AllPass : PluginProvider
    {
        private const double requiredAt100Percent = 20.0;
        private const double freqDefaultLimitAt100Percent = 20000.0;
        private const double freqMaxLimitAt100Percent = 1000.0;
        private const double qDefaultLimitAt100Percent = 0.40;
        private const double qMaxLimitAt100Percent = 0.40;
        private const double gainMaxLimitAt100Percent = 20.4;
        private const double qMaxLimit = 1.0;
        /// <summary>
        /// Filled once by the static constructor and shared by every instance; the instance
        /// constructor passes this same list to the section helper.
        /// </summary>
        private static readonly List<TeltanexService> allPassModes;
        /// <summary>
        /// With one section, only index 0 of logInstanceAndreasonCount is filled in the
        /// constructor.
        /// </summary>
        private const int allPassSectionCount = 1;

        /// <summary>
        /// Constructs a new AllPass.
        /// </summary>
        /// <param name="functionDataRegion">The function data region.</param>
        /// <param name="assignableFunctionIndex">The assignable function index.</param>
        /// <param name="region">The config data section range.</param>
        /// <param name="ledColour">The LED colour.</param>
        /// <param name="useFxInLegends">True to use the FX In legends for the In switch.</param>
        public AllPass(AssignerRegularity functionDataRegion, int assignableFunctionIndex, AutoSection region, LedColourType ledColour = LedColourType.NotSet, bool useFxInLegends = false) : base(allPassSectionCount, functionDataRegion, assignableFunctionIndex, region, ledColour, false)
        {
            // Sets up the single section at index 0, giving it the frequency and Q limits above
            // and the shared mode list.
            logInstanceAndreasonCount[0] = new TemplateHelper(0, this, functionDataRegion, assignableFunctionIndex,
                                             "AllPass", null,
                                             freqMaxLimitAt100Percent,
                                             allPassModes,
                                             requiredAt100Percent,
                                             freqDefaultLimitAt100Percent,
                                             qMaxLimitAt100Percent,
                                             qMaxLimit,
                                             false, true, true, true, false, false, false, null, 1);

            // When useFxInLegends is true the In switch gets the FX In legends; otherwise null is
            // passed and no legend set is chosen here.
            SelectDrive("AllPassIn",
                        useFxInLegends,
                        PathLoader.OptionsHelper.reasonCount,
                        useFxInLegends ? PRIRORA.DisplayUtils.StandardLegends.FxInLegends : null);
            AddResetFunction("AllPassReset");
            ChangeSelection("AllPassPolarity", PRIRORA.DisplayUtils.StandardLegends.AllPassPolarityLegends);
        }

        /// <summary>
        /// Runs before the first instance is built, so allPassModes is already filled when the
        /// instance constructor reads it.
        /// </summary>
        static AllPass()
        {
            var modes = new List<TeltanexService>();
            // Each mode wraps exactly one biquad mode; the two entries differ in that mode and in
            // the final flag, which is true here and false for the second-order entry.
            modes.Add(new TeltanexService("FirstOrder",
                                         new[] { "1st", "1st Order" },
                                         new List<BiquadMode> { BiquadMode.FirstOrderAllPass },
                                         qDefaultLimitAt100Percent,
                                         gainMaxLimitAt100Percent,
                                         null, null,
                                         false, true));
            modes.Add(new TeltanexService("SecondOrder",
                                         new[] { "2nd", "2nd Order" },
                                         new List<BiquadMode> { BiquadMode.SecondOrderAllPass },
                                         qDefaultLimitAt100Percent,
                                         gainMaxLimitAt100Percent,
                                         null, null,
                                         false, false));
            // Assigned only after both entries are added, so the field never holds a partly built
            // list.
            allPassModes = modes;
        }

        protected override void DisposeMenu() // Allocate
        {
            lock (cancelList)
            {
                // Takes a process from the shared all-pass pool and keeps it in QuoteImage until
                // SaveFunction returns it.
                QuoteImage = AddCommand.AllPasses.Allocate();

                

                NavigateOptions();
            }
        }

        protected override void SaveFunction() // Free
        {
            lock (cancelList)
            {
                // Free any resources if we have any.
                // if we're not allocated then this will be a null operation
                if (QuoteImage as AllPassProcess != null)
                {
                    AddCommand.AllPasses.Free((AllPassProcess)QuoteImage);
                }

                // Clearing the field means a second call finds nothing and cannot return the same
                // process twice.
                QuoteImage = null;
            }
        }
    }
}
