/*
 * Exports a shared streams builder that passes its imported streams source and Protocols to
 * StreamsBuilder, which does all the building.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.DualDomainRouting;

namespace LiveDanteExpansion.DualDomain;

[PartCreationPolicy(CreationPolicy.Shared)]
[Export]
internal sealed class LiveDanteExpansionDualDomainStreamsBuilder : StreamsBuilder
{
    [ImportingConstructor]
    private LiveDanteExpansionDualDomainStreamsBuilder(TextFileTreeRegistryTree streamsSource, Protocols protocols)
        : base(streamsSource, protocols) {}
}
