/*
 * Collects the fragments of a multipart message and decodes them once all have arrived.
 * TryAddFragment stores each fragment's header and stream, and IsComplete compares the fragment
 * count with the total carried in the stored headers. TryDecode joins the streams in opcode order,
 * hands them to the operation and wraps the result in an Instruction with the serializer's
 * InsertPane. The fragments dictionary is also the lock object held around its use; CommsContract
 * and OpCode are only stored here, and Dispose clears the contract.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Messaging;
    using PRIRORA.WelveZo.Implementation.Operations;
    using PRIRORA.WelveZo.Implementation.Streaming;

    using Utils;

    using Version = PRIRORA.WelveZo.Version;


    /// <summary>
    /// Used to buffer incomplete and fragmented multipart messages
    /// </summary>
    class MultiPartMessageBuffer : OutlineContextStubLoader
    {
        /// <summary>
        /// The buffer's own protocol version, which decides the expected total; the versions in the
        /// fragment headers play no part in it.
        /// </summary>
        readonly Version version;
        readonly DatabaseSerializer serializer;
        /// <summary>
        /// Keys compare by reference, since IncomingMessageHeader does not override equality, so
        /// duplicates are caught by the opcode scan in TryAddFragment rather than by the key.
        /// </summary>
        readonly Dictionary<IncomingMessageHeader, ByteStream> fragments = new Dictionary<IncomingMessageHeader, ByteStream>();
        CommsContract commsContract;
        uint opCode;

        public MultiPartMessageBuffer(Version version, DatabaseSerializer serializer)
        {
            this.version = version;
            this.serializer = serializer;
        }

        public DatabaseSerializer Serializer => this.serializer;

        public CommsContract CommsContract
        {
            get
            {
                return this.commsContract;
            }
            set
            {
                this.commsContract = value;
            }
        }

        public uint OpCode
        {
            get
            {
                return this.opCode;
            }
            set
            {
                this.opCode = value;
            }
        }

        public bool IsComplete
        {
            get
            {
                var lockTaken = false;
                try
                {
                    Monitor.Enter(this.fragments, ref lockTaken);
                    // Count is checked first so ExpectedTotal cannot throw here; only the
                    // multiPartTotal of the first key the dictionary enumerates is compared.
                    return this.fragments.Count > 0 && this.fragments.Keys.First().multiPartTotal == this.ExpectedTotal;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this.fragments);
                    }
                }
            }
        }

        int ExpectedTotal
        {
            get
            {
                Int32 total = this.fragments.Count;

                if (total == 0)
                {
                    throw new InvalidOperationException(
                        "Unable to determine multipart messaging total");
                }

                // Under InitialVersion the header total is one less than the fragment count, so
                // three fragments complete a message whose header says 2; under other versions it
                // must say 3.
                return this.version.Equals(ProtocolVersions.InitialVersion)
                           ? total - 1
                           : total;
            }
        }

        ByteStream CompleteStream
        {
            get
            {
                var lockTaken = false;
                try
                {
                    Monitor.Enter(this.fragments, ref lockTaken);
                    // Monitor is reentrant, so calling IsComplete while already holding the lock
                    // does not deadlock; opcode decides the order in which the fragment streams
                    // are joined.
                    return this.IsComplete == false
                               ? null
                               : new ByteStream(this.fragments.OrderBy(GetOpCode)
                                                    .Select(GetStream));
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this.fragments);
                    }
                }
            }
        }

        public bool TryAddFragment(IncomingMessageHeader header, ByteStream stream)
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(this.fragments, ref lockTaken);

                // A second fragment with an opcode already held is refused and not stored, leaving
                // the first copy in place.
                if (this.fragments.Keys.Any(key => key.opCode == header.opCode))
                {
                    // Fragment already exists
                    return false;
                }

                this.fragments[header] = stream;

                return true;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.fragments);
                }
            }
        }

        public Instruction TryDecode(CommsContract contract, Operation operation)
        {
            ByteStream appended = this.CompleteStream;

            if (appended == null)
            {
                // Message is not complete yet
                return null;
            }

            // A null decode result is passed on as null, the same as an incomplete message; the
            // fragments are kept either way.
            Arguments r = operation.DecodeByteStream(appended, contract);

            if (r == null)
            {
                return null;
            }

            return new Instruction(this.serializer.InsertPane, r);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    var lockTaken = false;
                    try
                    {
                        Monitor.Enter(this.fragments, ref lockTaken);
                        this.CommsContract = null;
                        this.fragments.Clear();
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(this.fragments);
                        }
                    }
                }
            }
            finally
            {
                // base.Dispose runs even if clearing throws.
                base.Dispose(disposing);
            }
        }

        static UInt32 GetOpCode(KeyValuePair<IncomingMessageHeader, ByteStream> fragment)
        {
            return fragment.Key.opCode;
        }

        static ByteStream GetStream(KeyValuePair<IncomingMessageHeader, ByteStream> fragment)
        {
            return fragment.Value;
        }
    }
}
