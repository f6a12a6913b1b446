namespace MidiIO
{
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes.MidiLib;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;
    using PRIRORA.Utils;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Sink for a stream of MIDI data
    /// </summary>
    public sealed class SolutionQueueRegistryTree :
        ProjectTypeRegistryTree<LineCollectionRegistryTree, 
        ServerProviderRegistryTree>
    { }
}
