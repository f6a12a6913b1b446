using System;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice.Memory;

namespace AudioEngine
{
    /// <summary>
    /// This class manages a single IO memory controller (for safe writing of data). A single IO memory controller can
    /// manage multiple target memory locations (addresses) within up to a single daisy-chained IO board.
    /// </summary>
    internal sealed class IoMemoryController : MemoryController
    {
        /// <summary>
        /// Command number used for writes to IO memory; the push manager receives on a different
        /// number.
        /// </summary>
        private const int kPushDataCommand = 76;
        private const int kMessageSize     = 128;

        [SuppressMessage("Microsoft.Design", "CA1051", Justification = "Use of constant in array sizes in derived classes.")]
        public const int kNumDaisyChainIndices = 2;

        private readonly DspConnections connections;

        internal IoMemoryController(DspConnections connections, int index) : base(index, kNumDaisyChainIndices)
        {
            this.connections = connections;
        }

        /// <summary>
        /// Payload order is controller index, daisy-chain index, word address, word count, then the
        /// words.
        /// </summary>
        protected override void SendValidatedData(int daisyChainIndex, int address, UInt16[] data)
        {
            TxMessage message = TxMessage.Allocate(kPushDataCommand, kMessageSize);
            message.AddInt(Index);
            message.AddInt(daisyChainIndex);
            message.AddInt(address);
            message.AddInt(data.Length);
            message.AddMultipleUInt16(data);

            // Only the active connection is written to, never a standby one.
            connections.ActiveConnection.SendMessage(message, false);
        }
    }
}
