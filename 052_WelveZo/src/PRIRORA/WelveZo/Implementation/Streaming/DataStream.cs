using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.WelveZo.Implementation.Streaming
{
    /// <summary>
    /// Converts an IEnumerable to an easily useable data stream (with position markers, etc.).
    /// </summary>
    public class DataStream<T> : IDisposable, IEnumerator<T>
    {
        private IEnumerable<T> data;
        private IEnumerator<T> enumerator;
        private readonly uint length;
        /// <summary>
        /// Counts the elements consumed so far. It never goes beyond length.
        /// </summary>
        private uint position;

        /// <summary>
        /// Constructor with all parameters.
        /// </summary>
        public DataStream(IEnumerable<T> data, uint length)
        {
            this.data = data;
            this.enumerator = this.data.GetEnumerator();
            this.length = length;
        }

        /// <summary>
        /// Copy constructor which clones the other stream and resets to state to match the other stream.
        /// </summary>
        public DataStream(DataStream<T> other)
        {
            if (other.data == null)
            {
                throw new ObjectDisposedException("other");
            }
            this.data = other.data;
            this.enumerator = data.GetEnumerator();
            this.length = other.length;

            // fast-forward to the marker position of the copied data stream
            while (Position != other.Position)
            {
                MoveNext();
            }
        }

        /// <summary>
        /// Constructs a merged data stream by concatenating an array (or other IEnumerable) of streams, ending
        /// each DataStream where the last ended, and starting the next where the last ended.
        /// </summary>
        public DataStream(IEnumerable<DataStream<T>> orderedStreams)
        {
            // Only the unread part of each stream, from its position up to its length, is copied
            // into the merged array.
            var concatenatedData = orderedStreams.SelectMany(s => s.AllocateBookmark).ToArray();

            this.data = concatenatedData;
            this.enumerator = data.GetEnumerator();
            this.length = (uint) concatenatedData.Length;
        }

        private IEnumerable<T> AllocateBookmark
        {
            get
            {
                return data.Skip((int) Position).Take((int) (length - Position));
            }
        }

        /// <summary>
        /// (Read-only) True if position marker has passed the available data in the stream.
        /// </summary>    
        public bool ReachedEnd
        {
            // The stream ends at the declared length even if the data holds more elements.
            get { return Position == length; }
        }

        /// <summary>
        /// The zero-based position marker used to keep track of which item the stream is currently pointing at.
        /// This has no significance on actual progression through the collection.
        /// </summary>
        public uint Position
        {
            get
            {
                return position;
            }
            private set
            {
                position = value;
            }
        }

        /// <summary>
        /// Advance data stream by one element, and update position marker accordingly.
        /// Position marker does not wrap around, and can point to one element outside the actual data array.
        /// </summary>
        public bool MoveNext()
        {
            if (enumerator == null)
            {
                throw new ObjectDisposedException(typeof(DataStream<T>).ToString());
            }

            // The declared length caps reading, so extra elements in the data are never returned.
            if (ReachedEnd)
            {
                return false;
            }

            bool success = enumerator.MoveNext();
            if (success)
            {
                ++Position;
            }

            return success;
        }

        /// <summary>
        /// Resets the stream to it's initial state.
        /// </summary>
        public void Reset()
        {
            if (enumerator == null)
            {
                throw new ObjectDisposedException(typeof (DataStream<T>).ToString());
            }

            // This relies on the enumerator supporting Reset. Enumerators that do not support it
            // throw here.
            enumerator.Reset();
            Position = 0;
        }

        /// <summary>
        /// Returns data element at position marker.
        /// </summary>
        public T Current
        {
            get
            {
                if (enumerator == null)
                {
                    throw new ObjectDisposedException(typeof(DataStream<T>).ToString());
                }

                return enumerator.Current;
            }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose resources. Dispose only non-managed resources if canDisposeManagedResources is false.
        /// </summary>
        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            if (canDisposeManagedResources)
            {
                // After dispose, MoveNext, Reset and Current throw ObjectDisposedException, and
                // copying this stream also throws.
                data = null;
                enumerator = null;
            }
        }
    }
}
