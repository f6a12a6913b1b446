using System;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// What a decorated string (<see cref="INetDecoratable.ToDecoratedString"/>) shows beside an
    /// entity's id, and how it is laid out.
    /// </summary>
    [Flags]
    public enum DecoratedStringFlags
    {
        None = 0,

        /// <summary>Show the entity's name beside its id.</summary>
        Name = 1 << 0,

        /// <summary>Show the name of the host an entity belongs to.</summary>
        ShowHostName = 1 << 1,

        /// <summary>Resolve ids to names through the network where they are not at hand.</summary>
        AutoResolve = 1 << 2,

        /// <summary>Show the id only, whatever else is set.</summary>
        IdOnly = 1 << 3,

        /// <summary>Show ids qualified by their host.</summary>
        IdQualified = 1 << 4,

        /// <summary>The shortest form.</summary>
        Short = 1 << 5,

        /// <summary>Lay the text out on one line with padding, for tables.</summary>
        Line = 1 << 6,

        /// <summary>Keep multi-part text on a single line.</summary>
        SingleLine = 1 << 7,

        /// <summary>Add detail such as times.</summary>
        Detail = 1 << 8,

        /// <summary>Add information an entity keeps about itself.</summary>
        IncludeInformation = 1 << 9,

        /// <summary>Add what logging needs beyond the usual.</summary>
        ExtendedLogging = 1 << 10,

        /// <summary>List the streams a path is made of.</summary>
        DecorateStreamsOfPath = 1 << 11,

        /// <summary>List streams compactly.</summary>
        CompactStreamList = 1 << 12,

        /// <summary>Show addresses and no names.</summary>
        OnlyPrintAddresses = 1 << 13,

        Default = Name | ShowHostName,

        StandardDecorators = Default | IncludeInformation,
    }
}
