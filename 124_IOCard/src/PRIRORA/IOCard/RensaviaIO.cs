using System.Collections.Generic;
using PRIRORA.IODevice;

namespace PRIRORA.IOCard
{
    public sealed class RensaviaIO
    {
        /// <summary>
        ///     Construction
        /// </summary>
        /// <param name="cardsHost"><see cref="IHostsIOCards"/> source.</param>
        /// <param name="rensaviaInputDomains">Iterator of (9) input <see cref="IODevice.DeviceIO"/></param>
        /// <param name="rensaviaOutputDomains">Iterator of (3) output <see cref="IODevice.DeviceIO"/></param>
        public RensaviaIO(IHostsIOCards cardsHost, IEnumerator<DeviceIO> rensaviaInputDomains,
            IEnumerator<DeviceIO> rensaviaOutputDomains)
        {
            // Both enumerators are handed to every card in turn, so a card that advances one
            // leaves fewer domains for the cards after it.
            foreach (CardDriver card in cardsHost.HostedIOCards)
            {
                card.BuildRensaviaInputPairs(rensaviaInputDomains);
                card.BuildRensaviaOutputPairs(rensaviaOutputDomains);
            }
        }
    }
}
