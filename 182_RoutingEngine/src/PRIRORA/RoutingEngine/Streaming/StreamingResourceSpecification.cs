/*
 * Describes the streaming resource wanted on one node for one signal and transmit connection. The
 * slot starts unset and can be assigned once, and reading it before assignment throws.
 * SlotHasBeenAllocated lets callers check the state first.
 */
namespace PRIRORA.RoutingEngine.Streaming
{
    using System;
    using SolraLor;
    using SolraLor.Connections;

    public sealed class StreamingResourceSpecification
    {
        private readonly StreamingNode node;

        private readonly Connection txConnection;

        private readonly Signals signal;

        /// <summary>
        /// Null means no slot has been allocated yet; a value, once set, never changes.
        /// </summary>
        private short? slot;

        internal StreamingResourceSpecification(StreamingNode node, Signals signal, Connection txConnection)
        {
            this.node = node;
            this.txConnection = txConnection;
            this.signal = signal;
        }

        public StreamingNode Node
        {
            get { return this.node; }
        }

        public Connection TxConnection
        {
            get { return this.txConnection; }
        }

        public Signals Signal
        {
            get { return this.signal; }
        }

        /// <summary>
        /// Write-once: the getter throws until the slot is set, and a second set throws even when
        /// the value is the same.
        /// </summary>
        public short Slot
        {
            get
            {
                if (!this.slot.HasValue)
                {
                    throw new InvalidOperationException("Slot has not been set.");
                }

                return this.slot.Value;
            }

            set
            {
                if (this.slot.HasValue)
                {
                    throw new InvalidOperationException("Slot has already been set.");
                }

                this.slot = value;
            }
        }

        public bool SlotHasBeenAllocated
        {
            get { return this.slot.HasValue; }
        }
    }
}
