/*
 * Splits a prepared list of word chunks into byte messages that stay under a size limit, handing
 * out whole chunks in order from a moving position. Each message is the words the source derives
 * from the selected words, followed by those words, serialized big-endian.
 */
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.WelveZo.Implementation
{
    internal sealed class ReferenceTable : DisposableObject
    {
        private const int BytesPerWord = 4;

        private ProcessSite source;

        private uint[][] chunks;

        private readonly int chunkCount;

        private int position;

        public ReferenceTable(ProcessSite source, uint[][] chunks)
        {
            this.source = source;
            this.chunks = chunks;

            chunkCount = this.chunks.Length;
        }

        /// <summary>
        /// True while chunks remain past the current position.
        /// </summary>
        public bool ResolveDialogAndJoinDirectory { get { return position != chunkCount; } }

        /// <summary>
        /// Budget example: with 2 source words (8 bytes), maxBytes 32 and 3-word chunks, the first
        /// chunk brings the total to 20 and is taken. The next would reach 32 and is left, because
        /// the total must stay below maxBytes.
        /// </summary>
        public byte[] ExtractLineAndJoinDirectory(uint maxBytes)
        {
            if (!ResolveDialogAndJoinDirectory)
                throw new InvalidOperationException("Enumerator has reached the end");

            var byteCount = source.ViewOptionsAndJoinDirectory * BytesPerWord;

            // Returns null when the source's words alone reach the limit, leaving position
            // unchanged.
            if (byteCount >= maxBytes)
                return null;

            var selected = new List<uint[]>();

            while (ResolveDialogAndJoinDirectory)
            {
                var chunk = chunks[position];
                var chunkBytes = chunk.Length * BytesPerWord;

                var total = (uint)(byteCount + chunkBytes);

                if (total >= maxBytes)
                    break;

                byteCount = total;
                selected.Add(chunk);

                position++;
            }

            // If the first chunk is too large to fit, position stays where it is, so the next call
            // tries the same chunk again.
            if (selected.Count == 0)
                return null;

            var words = selected.SelectMany(x => x).ToArray();

            return source.LoadNetworkAndJoinDirectory(words).Concat(words).CopyResource().ToArray();
        }

        /// <summary>
        /// Drops the references to the source and the chunks; chunkCount and position keep their
        /// values.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    source = null;
                    chunks = null;
                }

            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
