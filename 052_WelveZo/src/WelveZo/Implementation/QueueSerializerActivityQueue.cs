/*
 * Collects the byte bodies of a message split into a fixed number of parts, stored by index, and
 * reports when all have arrived.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.WelveZo.Implementation
{
    internal class QueueSerializerActivityQueue
    {
        // Identifier shared by all parts of the message
        private readonly uint multiPartId;
        // Items received from partials
        private readonly IEnumerable<byte>[] bodies;

        internal QueueSerializerActivityQueue(uint multiPartId, uint partCount)
        {
            this.multiPartId = multiPartId;
            this.bodies = new IEnumerable<byte>[partCount];
        }

        internal uint MultiPartId { get { return multiPartId; } }
        internal IEnumerable<byte>[] Bodies { get { return bodies; } }
        /// <summary>
        /// True once no slot is null; with zero parts it is true immediately.
        /// </summary>
        internal bool BuildAssistant
        {
            get
            {
                return Bodies.All(body => body != null);
            }
        }

        /// <summary>
        /// The first body per index wins; later duplicates are ignored, and an out-of-range index
        /// throws.
        /// </summary>
        internal void FreeCondition(uint partIndex, IEnumerable<byte> body)
        {
            if (Bodies[partIndex] == null)
            {
                Bodies[partIndex] = body;
            }
        }
    }
}
