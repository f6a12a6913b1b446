/*
 * Packs pre-split word segments into byte fragments that stay under a size limit. Each
 * NextFragment call takes whole segments in order, from where the previous call stopped, until the
 * next one would reach maxLength. It then puts the words from the header's
 * SaveTemplateAndPublishAssistant in front and converts everything to big-endian bytes. The
 * header's ViewMenuItemAndPublishAssistant word count is charged against the limit before any
 * segment.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.WelveZo.Implementation
{
    internal sealed class MessageFragmenter : DisposableObject
    {
        private const int BytesPerWord = 4;

        private FunctionHelper header;

        private uint[][] segments;

        private readonly int segmentCount;

        /// <summary>
        /// Index of the next segment to send; it advances only when a segment is placed in a
        /// fragment.
        /// </summary>
        private int position;

        public MessageFragmenter(FunctionHelper header, uint[][] segments)
        {
            this.header = header;
            this.segments = segments;
            this.segmentCount = this.segments.Length;
        }

        public bool HasMoreSegments
        {
            get
            {
                return !(this.position == this.segmentCount);
            }
        }

        public byte[] NextFragment(uint maxLength)
        {
            if (!this.HasMoreSegments)
            {
                throw new InvalidOperationException("Enumerator has reached the end");
            }
            // The limit is strict, so a header of 3 words (12 bytes) with maxLength 12 already
            // returns null.
            uint length = this.header.ViewMenuItemAndPublishAssistant * 4u;
            if (length >= maxLength)
            {
                return null;
            }
            List<uint[]> taken = new List<uint[]>();
            while (this.HasMoreSegments)
            {
                uint[] segment = this.segments[this.position];
                int segmentLength = segment.Length * 4;
                uint newLength = (uint)((long)length + segmentLength);
                // With a 12-byte header, maxLength 40 and segments of 5 and 3 words, the first
                // makes 32 bytes and is taken, and the second would make 44 and ends the loop.
                if (newLength >= maxLength)
                {
                    break;
                }
                length = newLength;
                taken.Add(segment);
                this.position++;
            }
            // Null means the next segment alone does not fit; position is unchanged, so repeating
            // the call with the same limit returns null again.
            if (taken.Count == 0)
            {
                return null;
            }
            uint[] body = taken.SelectMany((uint[] words) => words).ToArray<uint>();
            return this.header.SaveTemplateAndPublishAssistant(body).Concat(body).ToBytes().ToArray<byte>();
        }

        /// <summary>
        /// The base call sits in finally so it runs even if clearing the references throws.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    this.header = null;
                    this.segments = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
