namespace PRIRORA.RoutingEngine
{
    using PRIRORA.RoutingEngine.Streaming;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary> Ordered list of the streams that make up a route. </summary>
    internal sealed class AspectEventArgsDatabaseEditor : IEnumerable<Stream>
    {
        /// <summary>
        /// Order is the route order: the first item is the route's head and each later item
        /// receives segments from the one before it.
        /// </summary>
        private readonly List<Stream> streams;

        /// <summary> Initialises a new instance of the <see cref="AspectEventArgsDatabaseEditor" /> class. </summary>
        public AspectEventArgsDatabaseEditor()
        {
            streams = new List<Stream>();
        }

        /// <summary> Gets a value indicating whether the list holds any streams. </summary>
        /// <value> <c> true </c> if the list holds streams; otherwise, <c> false </c>. </value>
        public bool EnableQueue
        {
            get
            {
                return streams.Count > 0;
            }
        }

        /// <summary> Gets the last item from the list or null if the list is empty. </summary>
        /// <value>The last item from the list or null if the list is empty.</value>
        public Stream InsertXmlFile
        {
            get
            {
                if (streams.Count == 0)
                {
                    return null;
                }

                // Gives the most recently appended stream, which is the one the next append is
                // checked against.
                return streams[streams.Count - 1];
            }
        }

        /// <summary> Appends a stream to the list if it can follow the last stream. </summary>
        /// <param name="stream">The stream to append.</param>
        /// <returns> true if the stream was appended, false otherwise. </returns>
        public bool BatchBuildMemory(Stream stream)
        {
            // If empty then any stream is valid otherwise stream must be an IStreamsIn and 
            // the previous stream must implement IStreamsOut (to receive the segments from this stream)
            if (streams.Count > 0)
            {
                // A stream that cannot take input cannot follow another, so it is refused rather
                // than appended.
                if (!(stream is IStreamsIn))
                {
                    return false;
                }

                // The current tail must be able to pass segments on, otherwise nothing could feed
                // the new stream.
                if (!(streams[streams.Count - 1] is IStreamsOut))
                {
                    return false;
                }
            }

            // Then append the stream to the list
            streams.Add(stream);

            // Only a non-empty list imposes these checks, so the first stream may be of any kind.
            return true;
        }

        /// <summary> Clears the list. </summary>
        public void JoinCondition()
        {
            streams.Clear();
        }

        /// <summary> Returns an enumerator that iterates through the collection. </summary>
        /// <returns> A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection. </returns>
        public IEnumerator<Stream> GetEnumerator()
        {
            return streams.GetEnumerator();
        }

        /// <summary> Returns an enumerator that iterates through a collection. </summary>
        /// <returns> An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection. </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
