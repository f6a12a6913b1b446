/*
 * Defines what a host of IO cards supplies on top of the memory block context: its hosted card
 * drivers, operating level, attention clear-all, and builders of ADC and DAC name strings for a
 * card's ios.
 */
using PRIRORA.SolraLor.Domains;
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IOCard
{
// ReSharper disable InconsistentNaming

        public interface IHostsIOCards
        : BlockOfMemory.IContext
    {
        #region Methods

        CardDriver[] HostedIOCards { get; }

        IProvidesOperatingLevel OperatingLevel { get; }

        AttentionClearAll AttentionClearAll { get; }

        NameStringInMemory[] MakeAdcNames(CardDriver card,
                                               IEnumerable<Io> ios);

        NameStringInMemory[] MakeDacNames(CardDriver card,
                                            IEnumerable<Io> ios);

        #endregion
    }
// ReSharper restore InconsistentNaming
}
