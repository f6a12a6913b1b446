/*
 * Defines a four-band EQ processing block on top of PluginProvider. Each band gets its own
 * TemplateHelper, built from the per-band tables below: section types, frequency range, default
 * frequency and default Q. DisposeMenu takes a DSP EQ object from the engine pool and then has the
 * base class check that it has enough biquads. SaveFunction hands the object back. Both run under
 * the cancelList lock, which PluginProvider also holds while writing coefficients, so a
 * coefficient write and a swap of the DSP object here cannot interleave.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The four-band EQ block.
    /// </summary>
    internal class AspectOptions : PluginProvider
    {
        /// <summary>
        /// One for each EQ.
        /// </summary>
        private static readonly List<TeltanexService>[] sectionTypes = {
            // EQ1 - Low shelf and parametric modes
            new List<TeltanexService>
                {
                    // ShelfMaxQ is a const, so it can be read here before its declaration. A
                    // static readonly field would still be 0 at this point, because static
                    // initializers run in textual order. The fourth and fifth arguments of each
                    // entry have the same values as the matching MinQ/MaxQ constants below.
                    new TeltanexService("LowShelve", new[] {"LShf", "Low Shelf"}, new List<BiquadMode> { BiquadMode.LowShelve }, 0.5, ShelfMaxQ),
                    new TeltanexService("ConstantQ", new[] {"ConQ", "Constant Q"}, new List<BiquadMode> { BiquadMode.ConstQParametric }, 0.4, 20.4),
                    new TeltanexService("Parametric", new[] {"Leg", "Legacy"}, new List<BiquadMode> { BiquadMode.Parametric }, 0.4, 20.4)
                },
            // EQ2 - Parametric and Notch modes only
            new List<TeltanexService>
                {
                    new TeltanexService("ConstantQ", new[] {"ConQ", "Constant Q"}, new List<BiquadMode> { BiquadMode.ConstQParametric }, 0.4, 20.4),
                    new TeltanexService("Parametric", new[] {"Leg", "Legacy"}, new List<BiquadMode> { BiquadMode.Parametric }, 0.4, 20.4),
                    new TeltanexService("Notch", new[] {"Ntch", "Notch"}, new List<BiquadMode> { BiquadMode.Notch }, 0.1, 20.4, null, null, true)
                },
            // EQ3 - Parametric and Notch modes only
            new List<TeltanexService>
                {
                    new TeltanexService("ConstantQ", new[] {"ConQ", "Constant Q"}, new List<BiquadMode> { BiquadMode.ConstQParametric }, 0.4, 20.4),
                    new TeltanexService("Parametric", new[] {"Leg", "Legacy"}, new List<BiquadMode> { BiquadMode.Parametric }, 0.4, 20.4),
                    new TeltanexService("Notch", new[] {"Ntch", "Notch"}, new List<BiquadMode> { BiquadMode.Notch }, 0.1, 20.4, null, null, true)
                },
            // EQ4 - High shelf and parametric modes
            new List<TeltanexService>
                {
                    new TeltanexService("HighShelve", new[] {"HShf", "High Shelf"}, new List<BiquadMode> { BiquadMode.HighShelve }, 0.5, ShelfMaxQ),
                    new TeltanexService("ConstantQ", new[] {"ConQ", "Constant Q"}, new List<BiquadMode> { BiquadMode.ConstQParametric }, 0.4, 20.4),
                    new TeltanexService("Parametric", new[] {"Leg", "Legacy"}, new List<BiquadMode> { BiquadMode.Parametric }, 0.4, 20.4)
                },
        };

        /// <summary>
        /// These arrays are indexed by band, so entry i feeds the helper for EQ i+1. Each array
        /// needs uriPositionAndreasonCount entries, or the constructor loop throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static readonly double[] minFrequencies = { 20.0, 20.0, 20.0, 20.0 };
        private static readonly double[] maxFrequencies = { 20000.0, 20000.0, 20000.0, 20000.0 };
        /// <summary>
        /// EQ1 starts at 200 and EQ4 at 5000, both inside the 20 to 20000 range above.
        /// </summary>
        private static readonly double[] defaultFrequencies = { 200.0, 400.0, 3000.0, 5000.0 };
        private static readonly double[] defaultQs = { 0.4, 0.4, 0.4, 0.4 };

        /// <summary>
        /// This band count goes to the base constructor, which sizes logInstanceAndreasonCount from
        /// it.
        /// </summary>
        public const int uriPositionAndreasonCount = 4;
        private const double ShelfMinQ = 0.5;
        private const double ShelfMaxQ = 1.5;
        private const double ConstantQMinQ = 0.4;
        private const double ConstantQMaxQ = 20.4;
        private const double ParametricMinQ = 0.4;
        private const double ParametricMaxQ = 20.4;
        private const double NotchMinQ = 0.1;
        private const double NotchMaxQ = 20.4;

        /// <summary>
        /// Constructor
        /// </summary>
        public AspectOptions(AssignerRegularity assignerName, int assignerGroup, AutoSection assignerBlock, bool enableDefault, LedColourType colour = LedColourType.Magenta)
            : base(uriPositionAndreasonCount, assignerName, assignerGroup, assignerBlock, colour, true)
        {
            // Create the EQ1-4 template helpers
            for (var i = 0; i < uriPositionAndreasonCount; i++)
            {
                // Builds band i's helper from the name parts "EQ" and "1" to "4" (i+1), plus that
                // band's default frequency, section type list, range and default Q. The array slot
                // already exists because the base constructor allocated it.
                logInstanceAndreasonCount[i] = new TemplateHelper(i, this, assignerName, assignerGroup, "EQ", Convert.ToString(i+1), defaultFrequencies[i], sectionTypes[i], minFrequencies[i], maxFrequencies[i], 
                    defaultQs[i], 1.0, true, true, true, true, true, false, false, null,
                    0, Options.Options.PathEqUsesLowSampleRateBiquadCoeffCalculator);
            }

            SelectDrive("EQIn", enableDefault, PathLoader.OptionsHelper.reasonCount, null);

            // Expose the RESET function
            AddResetFunction("EQReset");

        }

        /// <summary>
        /// Takes a fresh EQ object from the DSP engine pool. NavigateOptions then compares its
        /// biquad count with the number the helpers reserved, and frees it again through
        /// SaveFunction if it falls short.
        /// </summary>
        protected override void DisposeMenu()
        {
            // SaveFunction takes this same lock again from inside NavigateOptions. A C# lock is
            // reentrant on one thread, so this nesting does not deadlock.
            lock (cancelList)
            {
                /* Allocate a new DSP EQ object */
                QuoteImage = DspEngine.AddCommand.Eqs.Allocate();

                NavigateOptions();
            }
        }


        protected override void SaveFunction()
        {
            /* Free the existing DSP EQ object, if any */
            lock (cancelList)
            {
                // Only an EqProcess came from the Eqs pool, so only that type is returned to it.
                // Any other value is just cleared below.
                if (QuoteImage is EqProcess)
                {
                    DspEngine.AddCommand.Eqs.Free((EqProcess)QuoteImage);
                }

                // With QuoteImage null, PluginProvider skips all coefficient writes until a new
                // object is allocated.
                QuoteImage = null;
            }
        }
    }
}
