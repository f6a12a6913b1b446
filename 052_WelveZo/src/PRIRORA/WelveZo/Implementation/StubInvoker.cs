/*
 * Collects the byte buffers of one multi-part message and decodes them as a whole once enough
 * parts are present. Parts are stored per header and rejected when their sequence number is
 * already held. Completion compares the header's declared total with the stored count, and
 * concatenation orders the buffers by sequence number before the Operation decodes them. Every
 * read and write of the buffer table happens under a lock on it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;


namespace PRIRORA.WelveZo.Implementation
{
    class StubInvoker : DisposableObject
    {
        private readonly Version version;
        private readonly ActionStream messageKey;
        private CommsContract settings;
        private uint number;

        /// <summary>
        /// Keyed by FormSettings instances, which compare by reference, so duplicate detection is
        /// done on partSequenceNumber rather than on the key.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Disposed in Dispose(bool)")]
        private readonly Dictionary<FormSettings, ByteStream> buffers = new Dictionary<FormSettings, ByteStream>();

        public StubInvoker(Version protocolVersion, ActionStream partialMessageKey)
        {
            version = protocolVersion;
            messageKey = partialMessageKey;
        }

        public ActionStream MessageKey => messageKey;

        public CommsContract CommsContract
        {
            get
            {
                return settings;
            }
            set
            {
                settings = value;
            }
        }

        public uint OpCode
        {
            get
            {
                return number;
            }
            set
            {
                number = value;
            }
        }

        public bool IsComplete
        {
            get
            {
                // The declared total is read from whichever header the dictionary enumerates
                // first.
                lock (buffers)
                    return buffers.Count > 0 && buffers.Keys.First().totalParts == TotalPartCount;
            }
        }

        private int TotalPartCount
        {
            get
            {
                int count = buffers.Count;

                if (count == 0)
                    throw new InvalidOperationException("Unable to determine multipart messaging total");

                // Under the initial protocol version one stored buffer is not counted: with
                // totalParts 3 the message is complete at 4 buffers, otherwise at 3.
                return version.Equals(ProtocolVersions.InitialVersion) ? count - 1 : count;
            }
        }

        private ByteStream ConcatenatedBuffer
        {
            get
            {
                // Re-entering the same lock through IsComplete is allowed because Monitor locks
                // are reentrant; an incomplete message yields null rather than a partial stream.
                lock (buffers)
                    return IsComplete ? new ByteStream(buffers.OrderBy(pair => pair.Key.partSequenceNumber).Select(pair => pair.Value)) : null;
            }
        }

        public bool AddBuffer(FormSettings settings, ByteStream payload)
        {
            // A repeated sequence number leaves the first buffer in place and returns false.
            lock (buffers)
                if (buffers.Keys.Any(key => key.partSequenceNumber == settings.partSequenceNumber))
                    return false;
                else
                {
                    buffers[settings] = payload;
                    return true;
                }
        }

        public Instruction TryDecode(CommsContract commsContract, Operation operation)
        {
            var buffer = ConcatenatedBuffer;

            if (buffer == null)
                return null;

            Arguments arguments = operation.DecodeByteStream(buffer, commsContract);

            return arguments == null ? null : new Instruction(messageKey.MessageSourceId, arguments);
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                    lock (buffers)
                    {
                        // Clearing drops the contract and every stored buffer reference, so a
                        // later IsComplete reports false.
                        CommsContract = null;
                        buffers.Clear();
                    }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
