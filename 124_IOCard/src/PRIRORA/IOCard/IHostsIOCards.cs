using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// A host that carries I/O cards (a router card): the cards' memory is part of the host's memory
    /// context, and the host owns the names of the cards' ADCs and DACs in its memory.
    /// </summary>
    public interface IHostsIOCards : BlockOfMemory.IContext
    {
        CardDriver[] HostedIOCards { get; }

        IProvidesOperatingLevel OperatingLevel { get; }

        AttentionClearAll AttentionClearAll { get; }

        NameStringInMemory[] MakeAdcNames(CardDriver card, IEnumerable<Io> ios);

        NameStringInMemory[] MakeDacNames(CardDriver card, IEnumerable<Io> ios);
    }
}
