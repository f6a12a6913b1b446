/*
 * Packs appended byte blocks into payloads no larger than the message payload limit minus the
 * reserved bytes. Each block stays whole: a block that would overflow the current payload starts a
 * new one. Enumeration yields either the lone payload or every payload in append order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Represents a byte array that may be split into multiple payloads.
    /// </summary>
    class DeploymentTree : OutlineContextStubLoader, IEnumerable<IEnumerable<byte>>
    {
        private readonly uint maxPayloadSize;
        /// <summary>
        /// Stays null until the first split. From then on it holds every payload, with the original
        /// one as element 0, so the count jumps from 1 to 2.
        /// </summary>
        private List<List<byte>> payloads;
        private List<byte> currentPayload = new List<byte>();

        public DeploymentTree(ushort reservedBytes)
        {
            // The reserved bytes come off every payload's capacity; for example, a limit of 100
            // with 8 reserved lets each payload hold 92 bytes.
            this.maxPayloadSize = MessagePayload.MaxSizeBytes - reservedBytes;
        }

        /// <summary>
        /// Returns the number of payloads required to contain the set of bytes appended to this object.
        /// 
        /// This will return 1 unless a call to <see cref="DisposeRegistryAndTestStream"/> has caused this object to be split.
        /// </summary>
        public ushort ExitAssistantAndTestStream
        {
            get
            {
                return (ushort)(this.payloads != null ? this.payloads.Count : 1);
            }
        }

        void StartNewPayload()
        {
            if (this.payloads == null)
            {
                this.payloads = new List<List<byte>>()
                {
                    this.currentPayload
                };
            }

            this.currentPayload = new List<byte>();
            this.payloads.Add(this.currentPayload);
        }

        public void DisposeRegistryAndTestStream(ICollection<byte> bytes)
        {
            var count = bytes.Count;

            // A block larger than a whole payload could never fit, so it is rejected before any
            // state changes.
            if (count > this.maxPayloadSize)
            {
                throw new ArgumentException("Block is too large to be written to a single payload.");
            }

            // With a capacity of 10, a payload holding 7 bytes accepts a 3-byte block, but a
            // 4-byte block goes into a new payload and leaves 3 bytes unused.
            if (this.currentPayload.Count + count > this.maxPayloadSize)
            {
                this.StartNewPayload();
            }

            this.currentPayload.AddRange(bytes);
        }

        public IEnumerator<IEnumerable<byte>> GetEnumerator()
        {
            if (this.payloads == null)
            {
                // Without a split, only the current payload is yielded, even when nothing was
                // appended, which matches the count of 1.
                return Enumerable.Repeat(this.currentPayload, 1).GetEnumerator();
            }

            return this.payloads.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                this.currentPayload = null;
                this.payloads = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
