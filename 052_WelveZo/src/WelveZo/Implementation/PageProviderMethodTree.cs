using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Reads a list of message bodies in order and merges as many as fit under a size limit into
    /// byte packets that share one header.
    /// </summary>
    internal sealed class PageProviderMethodTree : DisposableObject
    {
        // Number of bytes in one word.
        private const int fontLength = 4;                      // Bytes

        private FunctionHelperMethodTree         header;
        private uint[][]      messages;
        private readonly int messageCount;
        private int  position;

        /// <summary>
        /// Creates a reader over the supplied header and message words.
        /// </summary>
        public PageProviderMethodTree(FunctionHelperMethodTree messageHeader, uint[][] messageBody)
        {
            header = messageHeader;
            messages    = messageBody;
            messageCount    = messages.Length;
        }

        /// <summary>
        /// Returns true unless the entire chunk has been read.
        /// </summary>
        public bool QuoteNetworkAndPublishLine
        {
            get
            {
                // The position only ever advances by one per message taken, so it reaches
                // messageCount exactly once every message has been packed.
                return position != messageCount;
            }
        }

        /// <summary>
        /// Reads a packet into the buffer. Returns a null packet if maximumSize is to small.
        /// May read multiple packets and return merged packet if maximumSize allows it.
        /// </summary>
        public byte[] ExtractWindowAndPublishLine(uint maximumSize)
        {
            if (!QuoteNetworkAndPublishLine)
            {
                throw new InvalidOperationException("Enumerator has reached the end");
            }

            // Check if at least the header fits.
            var size = header.ConnectPartitionAndPublishLine*fontLength;
            // The limit is exclusive: a packet whose size equals maximumSize is rejected here and
            // in the loop below.
            if (size >= maximumSize)
            {
                return null;
            }

            // Add as many messages as possible.
            List<uint[]> packets = new List<uint[]>();
            // Messages are never split. The first message that would reach the limit stops the
            // loop and stays unread for the next call.
            while (QuoteNetworkAndPublishLine)
            {
                var message     = messages[position];
                int bytes    = message.Length * 4;
                // For example, a 20-byte header plus a 10-word message gives 60 bytes, which fits
                // only when maximumSize is 61 or more.
                var totalSize = unchecked((uint)(size + bytes));
                if (totalSize >= maximumSize)
                {
                    break;
                }

                size = totalSize;
                packets.Add(message);
                ++position;
            }

            // A null result with data still unread means the next message alone does not fit
            // beside the header. Calling again with the same limit returns null again.
            if (packets.Count == 0)
            {
                return null;
            }

            // Combine packets into one packet.
            var payload = packets.SelectMany(words => words).ToArray();
            // The header words are built from the merged payload, so they describe the whole
            // packet and not any single message.
            return MemoryLoaderMethodTree.CheckDatabase(header.CopyEditorAndPublishLine(payload).Concat(payload)).ToArray();
        }

        /// <summary>
        /// Dispose resources. Dispose only non-managed resources if canDisposeManagedResources is false.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // The references are cleared only on an explicit dispose. The finally block still
                // lets the base class run in every case.
                if (!canDisposeManagedResources)
                {
                    return;
                }

                header = null;
                messages    = null;
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
