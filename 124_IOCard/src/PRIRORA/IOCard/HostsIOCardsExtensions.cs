using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.UtilsLib;
using PRIRORA.IOCard.Adc;

namespace PRIRORA.IOCard
{
    public static class HostsIOCardsExtensions
    {
        #region All

        /// <summary>
        /// Gets all Adcs from IOCards in this host
        /// </summary>
        /// <returns>All ADcs</returns>
        public static IEnumerable<CardIO<AdcSettings>> Adcs(this IHostsIOCards host)
        {
            // Lazily evaluated, so each enumeration reads the current hosted cards.
            return host.HostedIOCards.SelectMany(x => x.Adcs);
        }

        /// <summary>
        /// Gets all DAcs from IOCards in this host
        /// </summary>
        /// <returns>All DAcs</returns>
        public static IEnumerable<CardIO<DacSettings>> Dacs(this IHostsIOCards host)
        {
            return host.HostedIOCards.SelectMany(x => x.Dacs);
        }

        /// <summary>
        /// Gets all Rensavia Input Pairs from IOCards in this host
        /// </summary>
        /// <returns>All Rensavia Inputs</returns>
        public static IEnumerable<CardIO<RensaviaInputPairSettings>> RensaviaInputPairs(this IHostsIOCards host)
        {
            return host.HostedIOCards.SelectMany(x => x.RensaviaInputPairs);
        }

        /// <summary>
        /// Gets all Rensavia Output Pairs from IOCards in this host
        /// </summary>
        /// <returns>All Rensavia Outputs</returns>
        public static IEnumerable<CardIO<RensaviaOutputPairSettings>> RensaviaOutputPairs(this IHostsIOCards host)
        {
            return host.HostedIOCards.SelectMany(x => x.RensaviaOutputPairs);
        }
        /// <summary>
        /// All inputs of all hosted cards
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public static IEnumerable<IODevice.DeviceIO> AllInputs(this IHostsIOCards host)
        {
            return host.HostedIOCards.SelectMany(x => x.DeviceInputs);
        }

        /// <summary>
        /// All outputs of all hosted cards
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public static IEnumerable<IODevice.DeviceIO> AllOutputs(this IHostsIOCards host)
        {
            return host.HostedIOCards.SelectMany(x => x.DeviceOutputs);
        }

        /// <summary>
        /// Inputs of all cards come first, then outputs.
        /// </summary>
        public static IEnumerable<IODevice.DeviceIO> AllIO(this IHostsIOCards host)
        {
            return Enumerables.Flatten(AllInputs(host), AllOutputs(host));
        }
        #endregion

        #region SettingsSettings
        /// <summary>
        /// Collects the settings of the selected IOs of the hosted cards
        /// </summary>
        private static IEnumerable<TSettings> SelectSettings<TSettings>(this IHostsIOCards host, Func<CardDriver, IEnumerable<CardIO<TSettings>>> selector)
        {
            // Collection stops at the first null card, so cards after a null one are left out of
            // the settings lists. A card whose selector returns null contributes no settings and
            // does not stop the scan.
            return host.HostedIOCards.TakeWhile(x => x != null)
                                .Select(x => selector(x) ?? Enumerable.Empty<CardIO<TSettings>>())
                                .TakeWhile(x => x != null)
                                .SelectMany(x => x)
                                .Select(x => x.Settings);
        }

        public static IEnumerable<AdcSettings> AdcSettings(this IHostsIOCards host)
        {
            return SelectSettings(host, c => c.Adcs);
        }

        public static IEnumerable<DacSettings> DacSettings(this IHostsIOCards host)
        {
            return SelectSettings(host, c => c.Dacs);
        }

        public static IEnumerable<RensaviaInputPairSettings> RensaviaInputPairSettings(this IHostsIOCards host)
        {
            return SelectSettings(host, c => c.RensaviaInputPairs);
        }

        public static IEnumerable<RensaviaOutputPairSettings> RensaviaOutputPairSettings(this IHostsIOCards host)
        {
            return SelectSettings(host, c => c.RensaviaOutputPairs);
        }
        #endregion

        #region Apply settings to cards

        /// <summary>
        /// Tries to apply a given highest level settings instance to the cards
        /// </summary>
        /// <returns>True if the settings were handled and did provoke a request to set IO.</returns>
        /// <remarks>See <see cref="TryApplyIOSettings"/> to try settings for individual IOs</remarks>
        public static bool TryApplySettings(this IHostsIOCards host, int settingsIndex, object settings)
        {
            // Result is true as soon as one settings list is recognised, even if it is empty or no
            // index matched a hosted IO. The outcome of each apply call is not used.
            var result = false;
            // One settings object may implement several of these interfaces, and then each
            // matching list is applied in turn. settingsIndex is not used here; each list entry is
            // applied at its own position.
            if (settings is IHasAdcSettings adcs)
            {
                // Adc inputs contain settings list
                for (int i = 0; i < adcs.Adcs.Length; ++i)
                {
                    // List position i is the global ADC index across all hosted cards, as resolved
                    // by GetIOAtIndex.
                    host.ApplyAdcSettings(i, adcs.Adcs[i]);
                }
                result = true;
            }

            if (settings is IHasDacSettings dacs)
            {
                // Dac outputs contain settings list
                for (int i = 0; i < dacs.Dacs.Length; ++i)
                {
                    host.ApplyDacSettings(i, dacs.Dacs[i]);
                }
                result = true;
            }

            if (settings is IHasRensaviaInputPairSettings inputPairs)
            {
                // Rensavia input pairs contain settings list
                for (int i = 0; i < inputPairs.RensaviaInputs.Length; ++i)
                {
                    host.ApplyRensaviaInputPairSettings(i, inputPairs.RensaviaInputs[i]);
                }
                result = true;
            }

            if (settings is IHasRensaviaOutputPairSettings outputPairs)
            {
                // Rensavia output pairs contain settings list
                for (int i = 0; i < outputPairs.RensaviaOutputs.Length; ++i)
                {
                    host.ApplyRensaviaOutputPairSettings(i, outputPairs.RensaviaOutputs[i]);
                }
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Applies a single IO's settings at the given global index. Returns false for an unknown
        /// settings type or an index with no IO.
        /// </summary>
        public static bool TryApplyIOSettings(this IHostsIOCards host, int settingsIndex, object settings)
        {
            if (settings is AdcSettings adcSettings)
            {
                return host.ApplyAdcSettings(settingsIndex, adcSettings);
            }

            if (settings is DacSettings dacSettings)
            {
                return host.ApplyDacSettings(settingsIndex, dacSettings);
            }

            if (settings is RensaviaInputPairSettings rensaviaInputPairSettings)
            {
                return host.ApplyRensaviaInputPairSettings(settingsIndex, rensaviaInputPairSettings);
            }

            if (settings is RensaviaOutputPairSettings rensaviaOutputPairSettings)
            {
                return host.ApplyRensaviaOutputPairSettings(settingsIndex, rensaviaOutputPairSettings);
            }

            return false;
        }

        public static bool ApplyAdcSettings(this IHostsIOCards host, int adcIndex, AdcSettings settings)
        {
            var adcInput = host.GetIOAtIndex(c => c.Adcs, adcIndex);

            // False when no IO exists at the index; otherwise the result of the IO's own apply.
            return adcInput?.ApplySettings(settings) ?? false;
        }
        public static bool ApplyDacSettings(this IHostsIOCards host, int dacIndex, DacSettings settings)
        {
            var dacInput = host.GetIOAtIndex(c => c.Dacs, dacIndex);

            return dacInput?.ApplySettings(settings) ?? false;
        }
        public static bool ApplyRensaviaInputPairSettings(this IHostsIOCards host, int rensaviaInputPairIndex, RensaviaInputPairSettings settings)
        {
            var pairInput = host.GetIOAtIndex(c => c.RensaviaInputPairs, rensaviaInputPairIndex);

            return pairInput?.ApplySettings(settings) ?? false;
        }
        public static bool ApplyRensaviaOutputPairSettings(this IHostsIOCards host, int rensaviaOutputPairIndex, RensaviaOutputPairSettings settings)
        {
            var outputPairInput = host.GetIOAtIndex(c => c.RensaviaOutputPairs, rensaviaOutputPairIndex);

            return outputPairInput?.ApplySettings(settings) ?? false;
        }
        #endregion

        /// <summary>
        /// Gets a specific IO specified by its index over all cards, 
        /// or null if the index is out of range of the complete set. 
        /// </summary>
        private static TSettings GetIOAtIndex<TSettings>(this IHostsIOCards host, Func<CardDriver, IEnumerable<TSettings>> selector, int index) where TSettings : class
        {
            if (index < 0)
                return null;

            // Null cards are skipped here rather than ending the scan, so an index can reach IOs
            // of cards that come after a null one. SelectSettings stops at that null instead, so
            // its positions can differ from these indices.
            return host.HostedIOCards.WhereNotNull()
                .SelectMany(x => selector(x) ?? Enumerable.Empty<TSettings>())
                .Skip(index)
                .Take(1)
                .FirstOrDefault();
        }
    }
}
