namespace PRIRORA.RoutingEngine.Streams
{
    using System;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;

    /// <summary>
    /// One request for a stream slot on a node's Tx connection; the slot is written once by an
    /// allocator.
    /// </summary>
    public sealed class StreamingResourceSpecification
    {
        private readonly StreamingNode streamNode;
        private readonly Connection txConnection;
        private readonly Signals signal;

        /// <summary>
        /// Null until an allocator assigns a slot, so zero remains a valid slot number.
        /// </summary>
        private Int16? slot;

        internal StreamingResourceSpecification(StreamingNode streamNode, Signals signal, Connection txConnection)
        {
            this.streamNode = streamNode;
            this.txConnection = txConnection;
            this.signal = signal;
        }

        /// <summary> The StreamNode associated with this resource request. </summary>
        public StreamingNode Node
        {
            get
            {
                return this.streamNode;
            }
        }

        /// <summary> The Tx Connection associated with this resource request. </summary>
        public Connection TxConnection
        {
            get
            {
                return this.txConnection;
            }
        }

        /// <summary> The signal requested for this resource request. </summary>
        public Signals Signal
        {
            get
            {
                return this.signal;
            }
        }

        /// <summary> A value indicating which (if any) slot within the origin node UET has been allocated. </summary>
        /// <remarks> Setting this value is intended only for resource allocators. </remarks>
        public Int16 Slot
        {
            get
            {
                // Reading before allocation throws; check SlotHasBeenAllocated first.
                if (!this.slot.HasValue)
                {
                    throw new InvalidOperationException("Slot has not been set.");
                }

                return this.slot.Value;
            }

            set
            {
                // Write-once: a second assignment throws even with the same value, so one request
                // cannot be allocated twice.
                if (this.slot.HasValue)
                {
                    throw new InvalidOperationException("Slot has already been set.");
                }
                
                this.slot = value;
            }
        }

        /// <summary> A value indicating whether a slot has been assigned for the requested stream. </summary>
        public Boolean SlotHasBeenAllocated
        {
            get
            {
                return this.slot.HasValue;
            }
        }
    }
}
