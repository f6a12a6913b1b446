using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard.Adc;

namespace PRIRORA.IOCard
{
    public sealed class AnalogueIO
    {
        private readonly NameStringInMemory[] adcNames;
        private readonly NameStringInMemory[] dacNames;

        /// <summary>
        ///     Construction
        /// </summary>
        /// <param name="cardsHost"><see cref="IHostsIOCards"/> source.</param>
        /// <param name="adcDomains">Iterator of 8 x <see cref="IODevice.DeviceIO"/></param>
        /// <param name="dacDomains">Iterator of 8 x <see cref="IODevice.DeviceIO"/></param>
        public AnalogueIO(IHostsIOCards cardsHost, IEnumerator<DeviceIO> adcDomains,
            IEnumerator<DeviceIO> dacDomains)
        {
            // The same two enumerators are shared across all cards, so cards claim domains in the
            // order they are hosted.
            foreach (CardDriver card in cardsHost.HostedIOCards)
            {
                card.BuildAdcs(adcDomains);
                card.BuildDacs(dacDomains);
            }
            // Names are flattened card by card, so index 0 belongs to the first card's first ADC
            // and the indices continue into the next card.
            adcNames = cardsHost.HostedIOCards.SelectMany(card => card.Adcs.Select(adc => adc.NameInMemory)).ToArray();
            dacNames = cardsHost.HostedIOCards.SelectMany(card => card.Dacs.Select(dac => dac.NameInMemory)).ToArray();
        
        }

        /// <summary>
        ///     Gets the name of the indexed ADC input.
        /// </summary>
        /// <param name="index">Index of the ADC input.</param>
        /// <returns>Name of the indexed ADC input, or null when out of range.</returns>
        public NameStringInMemory GetAdcName(uint index)
        {
            // Since the index is unsigned, negative values cannot occur and only the upper bound
            // needs checking. For example, with 8 names an index of 8 returns null.
            if (adcNames.Length <= index)
                return null;
            return adcNames[index];
        }

        /// <summary>
        ///     Gets the name of the indexed DAC output.
        /// </summary>
        /// <param name="index">Index of the DAC output.</param>
        /// <returns>Name of the indexed DAC output, or null when out of range.</returns>
        public NameStringInMemory GetDacName(uint index)
        {
            if (dacNames.Length <= index)
                return null;
            return dacNames[index];
        }
    }
}
