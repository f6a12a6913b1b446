namespace PRIRORA.RoutingEngine
{
    using System.Collections;
    using System.Collections.Generic;
    using PRIRORA.RoutingEngine.Streaming;

    /// <summary>
    /// Ordered chain of streams that traverses to a destination.
    /// <remarks>Implements a builder pattern.</remarks>
    /// </summary>
    internal sealed class DatabaseSiteBuilderType : IEnumerable<Stream>
    {
        private readonly List<Stream> streams = new List<Stream>();

        public DatabaseSiteBuilderType()
        {
        }

        /// <summary>
        /// Gets a value indicating whether this chain holds at least one stream.
        /// </summary>
        /// <value><c>true</c> if this chain is not empty; otherwise, <c>false</c>.</value>
        public bool IncreaseProcess
        {
            get
            {
                return this.streams.Count > 0;
            }
        }

        /// <summary>
        /// Gets the last stream in this chain.
        /// </summary>
        /// <value>The last stream, or <c>null</c> if empty.</value>
        public Stream SearchDevice
        {
            get
            {
                // Null on an empty chain, so callers must check before using the last stream.
                return this.streams.Count == 0 ? null : this.streams[this.streams.Count - 1];
            }
        }

        /// <summary>
        /// A stream joins a non-empty chain only when it accepts input and the current last stream
        /// gives output; the first stream is always accepted.
        /// </summary>
        public bool AllocateTemplate(Stream stream)
        {
            if (this.streams.Count > 0)
            {
                IStreamsIn nextIn = stream as IStreamsIn;
                if (nextIn == null)
                {
                    // A rejected stream leaves the chain unchanged, so the caller may try another
                    // stream.
                    return false;
                }

                IStreamsOut lastOut = this.streams[this.streams.Count - 1] as IStreamsOut;
                if (lastOut == null)
                {
                    return false;
                }
            }

            this.streams.Add(stream);
            return true;
        }

        /// <summary>
        /// Resets this object to its empty state.
        /// </summary>
        public void CheckAction()
        {
            this.streams.Clear();
        }

        public IEnumerator<Stream> GetEnumerator()
        {
            return this.streams.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
