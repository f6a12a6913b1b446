/*
 * Collects the body streams of one multipart message until the expected number of parts is
 * present, then joins them in part-index order and decodes them with a supplied operation. Parts
 * are keyed by their header objects, a duplicate part index is refused, and every access to the
 * parts takes a lock on the part dictionary. The decoder sets the opcode and contract after
 * construction, checks IsComplete after each AddPart, and then calls BuildInstruction.
 */
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo.Implementation.Operations;
using System;
using System.Collections.Generic;
using System.Linq;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Implementation
{
    internal class MultiPartMessageAssembler : IDisposable
    {
        public MultiPartMessageAssembler(Version version, ActivityListMethodTree key)
        {
            this.version = version;
            this.key = key;
        }

        public ActivityListMethodTree Key
        {
            get { return this.key; }
        }

        public CommsContract CommsContract
        {
            get { return this.commsContract; }
            set { this.commsContract = value; }
        }

        public uint OpCode
        {
            get { return this.opCode; }
            set { this.opCode = value; }
        }

        public bool IsComplete
        {
            get
            {
                lock (this.parts)
                    return this.parts.Count > 0 && this.parts.Keys.First().MultiPartTotal == ( Int64 )this.ExpectedPartCount;
            }
        }

        /// <summary>
        /// For the initial protocol version one stored part is not counted: with a header total of
        /// 3, the message is complete only when 4 parts are stored, while other versions need 3.
        /// </summary>
        private Int32 ExpectedPartCount
        {
            get
            {
                Int32 count = this.parts.Count;
                // IsComplete checks for a non-empty dictionary first, so its calls never reach
                // this throw.
                if (count == 0)
                    throw new InvalidOperationException( "Unable to determine multipart messaging total" );
                if (this.version.Equals( ProtocolVersions.InitialVersion ))
                    return count - 1;
                return count;
            }
        }

        private ByteStream AssembledStream
        {
            get
            {
                lock (this.parts)
                {
                    // Monitor locks are re-entrant, so calling IsComplete while this lock is
                    // already held does not deadlock.
                    if (!this.IsComplete)
                        return null;
                    // Streams are joined in part-index order, whatever order they arrived in.
                    return new ByteStream( this.parts.OrderBy( m => m.Key.PartIndex ).Select( m => m.Value ) );
                }
            }
        }

        public Boolean AddPart(MessageHeader header, ByteStream stream)
        {
            lock (this.parts)
            {
                // A part whose index is already stored is refused with false, and the stored part
                // stays.
                if (this.parts.Keys.Any( part => part.PartIndex == header.PartIndex ))
                    return false;
                this.parts[header] = stream;
                return true;
            }
        }

        public Instruction BuildInstruction(CommsContract commsContract, Operation operation)
        {
            var stream = this.AssembledStream;
            // Null comes back when parts are still missing or when the operation cannot decode the
            // joined stream.
            if (stream == null)
                return null;

            Arguments arguments = operation.DecodeByteStream( stream , commsContract );
            if (arguments == null)
                return null;

            return new Instruction( this.key.AllocateBookmark , arguments );
        }

        public void Dispose()
        {
            this.Dispose( true );
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                lock (this.parts)
                {
                    this.CommsContract = null;
                    // Clears the collected parts and the contract.
                    this.parts.Clear();
                }
            }
        }

        private readonly Version version;
        private readonly ActivityListMethodTree key;
        private CommsContract commsContract;
        private UInt32 opCode;
        private readonly Dictionary<MessageHeader , ByteStream> parts = new Dictionary<MessageHeader , ByteStream>();
    }
}
