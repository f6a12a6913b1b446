/*
 * Packs byte blocks into a series of payloads, each capped by a capacity fixed at construction as
 * the message maximum minus the reserved bytes. Callers check space with CanAdd or call TryAdd,
 * which appends a whole block to the current working payload or rejects it. CompletePayload moves
 * the working payload into the completed list and starts an empty one. PayloadCount and Payloads
 * report the completed payloads plus the working one when it holds data. Disposal drops both
 * collections.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.UtilsLib;
    using SolteRen.ConMon;

    /// <summary>
    /// Writes multiple payloads into a given space and generates
    /// collections of payloads
    /// </summary>
    internal class StoreEditor : DisposableObject
    {
        private readonly uint _capacity;
        private List<byte> _workingPayload = new List<byte>();
        private List<List<byte>> _completedPayloads;
        public StoreEditor(ushort reservedBytes)
        {
            _capacity = MessagePayload.MaxSizeBytes - reservedBytes;
        }

        public uint Capacity
        {
            get { return _capacity; }
        }

        public System.UInt16 PayloadCount
        {
            get
            {
                // Counts the completed payloads plus one for a non-empty working payload; for
                // example, 2 completed and a working payload with bytes gives 3.
                int result = 0;
                if (_completedPayloads != null)
                {
                    result += _completedPayloads.Count;
                }

                if (_workingPayload.Count > 0)
                {
                    ++result;
                }

                return (System.UInt16)result;
            }
        }

        public System.UInt32 RemainingCapacity
        {
            // Only the working payload uses up space; for example, with a capacity of 100 and 60
            // working bytes, 40 remain.
            get { return (uint)(Capacity - _workingPayload.Count); }
        }

        public IEnumerable<IEnumerable<byte>> Payloads
        {
            get
            {
                if (_completedPayloads != null)
                {
                    foreach (var payload in _completedPayloads)
                        yield return payload;
                }

                // An empty working payload is not yielded, so this lists as many as PayloadCount.
                if (_workingPayload.Count > 0)
                    yield return _workingPayload;
            }
        }

        public void CompletePayload()
        {
            // An empty payload is never archived, so every completed payload holds at least one
            // byte.
            if (_workingPayload.Count == 0)
            {
                throw new InvalidOperationException("Working payload has not had any data added to it");
            }

            if (_completedPayloads == null)
            {
                _completedPayloads = new List<List<byte>> {_workingPayload};
            }
            else {
                _completedPayloads.Add(_workingPayload);
            }
            
            // A fresh list is needed because the completed collection now holds the old instance,
            // so clearing it would empty an archived payload.
            _workingPayload = new List<byte>();
        }

        public Boolean TryAdd(ICollection<byte> bytes)
        {
            // A block is added whole or not at all; with 40 bytes remaining, a 41-byte block
            // returns false and leaves the payload unchanged.
            if (!CanAdd((uint)bytes.Count))
            {
                return false;
            }
            
            _workingPayload.AddRange(bytes);

            return true;
        }

        public Boolean CanAdd(UInt32 byteCount)
        {
            return (byteCount <= RemainingCapacity);
        }

        protected override void Dispose(Boolean managed)
        {
            // The finally block makes sure the base disposal runs even if the clearing steps
            // throw.
            try
            {
                _workingPayload = null;
                _completedPayloads = null;
            }
            finally
            {
                base.Dispose(managed);
            }
        }
    }
}
