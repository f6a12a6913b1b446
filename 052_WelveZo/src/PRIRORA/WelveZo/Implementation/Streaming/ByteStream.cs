using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation.Streaming
{
    /// <summary>
    /// Converts an IEnumerable of bytes into a more useful class.
    /// </summary>
    public sealed class ByteStream : DataStream<byte>
    {
        /// <summary>
        /// Constructor with all parameters.
        /// </summary>
        public ByteStream(IEnumerable<byte> bytes, uint length)
            : base(bytes, length)
        {
        }

        /// <summary>
        /// Copy constructor which clones the other stream and resets to state to match the other stream.
        /// </summary>
        public ByteStream(ByteStream other)
            : base(other)
        {
        }

        /// <summary>
        /// Constructs a ByteStream by concatenating an array (or other IEnumerable) of streams, ending
        /// each ByteStream where the last ended, and starting the next where the last ended.
        /// </summary>
        public ByteStream(IEnumerable<ByteStream> orderedStreams)
            : base(orderedStreams)
        {
        }
    }
}
