/*
 * Extension method that spreads one source's AutoPad enable and operating-level parameters to a
 * set of channels. For each channel, it first hands over the AutoPad switch and then sets the gain
 * range of every mic gain handler from both parameters. MultipleDeviceDriver calls it after its IO
 * is built, passing its inputs cast to IActionCollection and itself as the source.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Provide utility functions to configure the drivers.
    /// </summary>
    internal static class Constants
    {
        #region Public Static Methods

        /// <summary>
        ///  Configure parameters for all gain conditioning providers based on a single provider.
        /// </summary>
        /// <param name="analogueGainConditioningProviders">The providers to configure.</param>
        /// <param name="analogueGainConditioningProvider">The provider that provides the param values.</param>
        public static void ConfigureParameters(
            [SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP001:Dispose created.",
                Justification =
                    "This parameter is the result of the method and thus it's ok to not dispose it here.")]
            this IEnumerable<IActionCollection> analogueGainConditioningProviders,
            [SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP006:Implement IDisposable",
                Justification = "We are not disposing the parameters here and the are ther permantent remeber.")]
            IProvidesAnalogueGainConditioning analogueGainConditioningProvider)
        {
            // The source is read once per channel and once per handler, so a null source would
            // fail on the first iteration.
            PriroraAssert.Assert(analogueGainConditioningProvider != null, "analogueGainConditioningProvider != null");
            PriroraAssert.Assert(analogueGainConditioningProviders != null, "micGainOwners != null");

            // The sequence is enumerated only once. An empty sequence leaves nothing configured
            // and raises no error.
            foreach (var provider in analogueGainConditioningProviders)
            {
                // The AutoPad switch is handed over before the gain handlers are configured, so
                // each channel holds the switch before its ranges are set.
                provider.ConfigureAutoPadEnableParameter(analogueGainConditioningProvider.AutoPadEnable);

                // Every handler receives the same AutoPad and OperatingLevel pair.
                foreach (GainAdjustmentHandler handler in provider.MicGainParameter)
                {
                    handler.ConfigureDeviceGainRangeModifiers(
                        analogueGainConditioningProvider.AutoPadEnable,
                        analogueGainConditioningProvider.OperatingLevel);
                }
            }
        }

        #endregion
    }
}
