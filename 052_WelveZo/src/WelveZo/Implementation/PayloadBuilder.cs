/*
 * Packs byte chunks into a series of payloads, each holding at most a fixed number of bytes. Each
 * chunk goes whole into a working payload; when a chunk does not fit, the caller completes the
 * working payload and tries again on a fresh one. Completed payloads are kept in order and listed
 * before the working one, which counts only once it holds data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal class PayloadBuilder : DisposableObject
    {
        /// <summary>
        /// Created by the first completion and null until then.
        /// </summary>
        private List<List<byte>> completedPayloads;
        private readonly UInt32 maxPayloadDataLength;
        private List<byte> workingPayload = new List<byte>();

        public PayloadBuilder(UInt32 maxPayloadDataLength)
        {
            this.maxPayloadDataLength = maxPayloadDataLength;
        }

        public UInt32 MaxPayloadDataLength => maxPayloadDataLength;
        public UInt16 PayloadCount
        {
            get
            {
                Int32 count = 0;
                if (this.completedPayloads != null)
                    count += this.completedPayloads.Count;
                if (this.workingPayload.Count > 0)
                    ++count;
                // The count is truncated to 16 bits by the cast.
                return ( UInt16 )count;
            }
        }

        /// <summary>
        /// With a limit of 8 and 5 bytes in the working payload, this is 3, so CanFit(3) is true
        /// and CanFit(4) is false.
        /// </summary>
        public UInt32 RemainingCapacity => ( UInt32 )( this.MaxPayloadDataLength - this.workingPayload.Count );

        public IEnumerable<IEnumerable<byte>> Payloads
        {
            get
            {
                if (this.completedPayloads != null)
                {
                    // The lists are yielded themselves, without copying.
                    foreach (List<byte> payload in this.completedPayloads)
                        yield return payload;
                }
                if (this.workingPayload.Count > 0)
                    yield return this.workingPayload;
            }
        }

        public void CompleteWorkingPayload()
        {
            // Refusing an empty working payload keeps every completed payload non-empty.
            if (this.workingPayload.Count == 0)
                throw new InvalidOperationException( "Working payload has not had any data added to it" );
            if (this.completedPayloads == null)
                this.completedPayloads = new List<List<byte>> { this.workingPayload };
            else
                this.completedPayloads.Add( this.workingPayload );
            this.workingPayload = new List<byte>();
        }

        public Boolean TryAddData(ICollection<byte> data)
        {
            PriroraAssert.Assert( data != null );
            // All or nothing: a chunk that does not fit is neither split nor added, and a chunk
            // longer than the limit can never be added.
            if (!this.CanFit( ( UInt32 )data.Count ))
                return false;
            this.workingPayload.AddRange( data );
            PriroraAssert.Assert( this.workingPayload.Count <= this.MaxPayloadDataLength );
            return true;
        }

        public Boolean CanFit(UInt32 length)
        {
            return length <= this.RemainingCapacity;
        }

        protected override void Dispose(Boolean canDisposeManagedResources)
        {
            try
            {
                this.workingPayload = null;
                this.completedPayloads = null;
            }
            finally
            {
                base.Dispose( canDisposeManagedResources );
            }
        }
    }
}
