using System.Collections.Generic;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.Tests.RoutingEngine
{
    /// <summary>
    /// Stands in for an audio network protocol: its connections carry audio, and its allocator
    /// hands out the next free slot on a sending terminal.
    /// </summary>
    internal sealed class TestLink : CommunicationsProtocol, IAllocatesStreamingResources
    {
        private readonly Dictionary<Terminal, short> nextSlot = new Dictionary<Terminal, short>();

        public TestLink() : base("RoutingEngine test link")
        {
        }

        public override Signals SupportedSignals => Signals.Audio;

        public override Connection BuildConnection(ConnectionID id, global::PRIRORA.NetworkTypes.Redundancy.RedundancyRank redundancy = global::PRIRORA.NetworkTypes.Redundancy.RedundancyRank.Main)
        {
            return new Connection(id, new Classification(Title), SupportedSignals, redundancy);
        }

        public CommunicationsProtocol Protocol => this;

        public bool AllocateForOriginStream(StreamingResourceSpecification specification, Address localSourceAddress)
        {
            lock (nextSlot)
            {
                nextSlot.TryGetValue(specification.TxConnection.FromTerminal, out short slot);
                specification.Slot = ++slot;
                nextSlot[specification.TxConnection.FromTerminal] = slot;
                return true;
            }
        }

        public bool AllocateForThroughStream(StreamingResourceSpecification specification, IStreamsOut precedingStream) => false;
    }
}
