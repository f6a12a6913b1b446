/*
 * Splits a list of word arrays into byte chunks that stay below a size limit, each chunk led by
 * words from a header. NextChunk starts from the header's PrintTeltanexAndDisconnectNetwork value
 * times four bytes. It then adds whole components from the current position while the total stays
 * below maxChunkLength. Finally it asks the header for prefix words for the selected words and
 * serialises the prefix and the components big-endian. Dispose drops both references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.Composition;


namespace PRIRORA.WelveZo.Implementation
{
    internal sealed class ChunkBuilder : EphemeralObject
    {
        private const Int32 handlerPosition = 4;

        private PathStream header;
        private UInt32[][] components;
        private readonly Int32 componentCount;
        /// <summary>
        /// position indexes the next component not yet placed in a chunk and only moves forward.
        /// </summary>
        private Int32 position;

        public ChunkBuilder(PathStream header, UInt32[][] components)
        {
            this.header = header;
            this.components = components;
            this.componentCount = this.components.Length;
        }

        public Boolean HasMore => position != componentCount;

        public Byte[] NextChunk(UInt32 maxChunkLength)
        {
            // Arithmetic here wraps on overflow instead of throwing.
            unchecked
            {
                if (!HasMore)
                    throw new InvalidOperationException("Enumerator has reached the end");

                UInt32 newChunkLength = header.PrintTeltanexAndDisconnectNetwork * 4u;

                // If the header alone reaches the limit, null is returned and position is
                // unchanged, so repeated calls keep returning null.
                if (newChunkLength >= maxChunkLength)
                    return null;

                var collectedComplexes = new List<UInt32[]>();

                while (HasMore)
                {
                    UInt32[] component = components[position];

                    Int32 componentLength = component.Length * 4;
                    UInt32 newComponentLength = (UInt32)(newChunkLength + componentLength);

                    // The test is >=, so a chunk stays strictly below the limit: with an 8-byte
                    // header and limit 20, a 2-word component (16 bytes) fits but a 3-word one (20
                    // bytes) does not.
                    if (newComponentLength >= maxChunkLength)
                        break;

                    newChunkLength = newComponentLength;

                    collectedComplexes.Add(component);
                    position++;
                }

                // If even the first remaining component does not fit, position stays put and that
                // component is never consumed.
                if (collectedComplexes.Count == 0)
                    return null;

                UInt32[] selectedComponents = collectedComplexes.SelectMany(x => x).ToArray();

                IEnumerable<UInt32> wholeChunk = header.ExtractToolboxAndDisconnectNetwork(selectedComponents)
                    .Concat(selectedComponents);

                return ByteWordConversion.ToBytes(wholeChunk).ToArray();
            }
        }

        protected override void Dispose(Boolean disposing)
        {
            try
            {
                if (disposing)
                {
                    this.header = null;
                    this.components = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
