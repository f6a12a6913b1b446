namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Support class handing out increasing sequence numbers for file rotation events.
    /// </summary>
    internal sealed class DialogEventArgsStubLoader
    {
        /// <summary>
        /// The next sequence number to hand out.
        /// </summary>
        private uint fileID = 1;

        /// <summary>
        /// The lock keeps the read-and-increment atomic, so concurrent callers never receive the
        /// same number.
        /// </summary>
        private readonly object lockInstance = new object();

        /// <summary>
        /// Gets the next sequence number
        /// </summary>
        public uint DetachBookmark
        {
            get
            {
                lock (this.lockInstance)
                {
                    // Numbers start at 1 and rise by one per read; after uint.MaxValue the value
                    // wraps to 0.
                    return this.fileID++;
                }
            }
        }
    }
}
