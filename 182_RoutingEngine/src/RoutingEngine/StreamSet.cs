using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using System.Collections.Generic;



namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Maintains an ordered list of previously used streams.
    /// </summary>
    internal sealed class StreamSet : IEnumerable<Stream>
    {
        /// <summary>
        /// Contains the stream set, in the order they were added.
        /// </summary>
        private readonly List<Stream> streams = new List<Stream>();

        /// <summary>
        /// Initialises a new instance of the <see cref="StreamSet"/> class.
        /// </summary>
        public StreamSet()
        {
        }

        /// <summary>
        /// Gets a value indicating whether any streams were added.
        /// </summary>
        /// <value><c>true</c> if any streams were added, otherwise <c>false</c>.</value>
        public bool HasStreams
        {
            get
            {
                return streams.Count > 0;
            }
        }

        /// <summary>
        /// Gets the stream added last, or <c>null</c> if the set is empty.
        /// </summary>
        public Stream LastStream
        {
            get
            {
                // An empty set yields null rather than throwing, so callers must check the result
                // before use.
                if (streams.Count == 0)
                    return null;

                return streams[streams.Count - 1];
            }
        }

        /// <summary>
        /// Adds the stream if the set is empty, or if the stream takes input and the
        /// last stream in the set gives output. Otherwise the stream is not added.
        /// </summary>
        /// <param name="stream">The stream to be added.</param>
        /// <returns><c>true</c> if the stream was added.</returns>
        public bool TryAdd(Stream stream)
        {
            // Once the set has streams, a new one must accept input and the previous last one must
            // give output, so the set always forms a chain where each stream can feed the next. A
            // rejected stream leaves the set unchanged.
            if (this.streams.Count > 0)
            {
                if (!(stream is IStreamsIn))
                {
                    return false;
                }
                if (!(this.streams[this.streams.Count - 1] is IStreamsOut))
                {
                    return false;
                }
            }
            // The first stream is always accepted, whatever its type.
            this.streams.Add(stream);
            return true;
        }

        /// <summary>
        /// Clears the stream set, resetting it to the empty state.
        /// </summary>
        public void Clear()
        {
            streams.Clear();
        }

        #region Collection classes

        /// <summary>
        /// Returns an enumerator over the streams, in the order they were added.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<Stream> GetEnumerator()
        {
            // The enumeration order is the insertion order, which the qualifier relies on when it
            // walks the chain from the first stream to the last.
            return streams.GetEnumerator();
        }

        /// <inheritdoc/>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
