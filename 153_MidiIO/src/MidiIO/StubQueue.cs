namespace MidiIO
{
    using PRIRORA.SolraLor;
        /// <summary>
    /// Defines a dynamic data queue.
    /// </summary>
    public interface StubQueue
    {

        /// <summary>
        /// Gets the unique handle of this <see cref="StubQueue"/>. Used for queue registration.
        /// </summary>
        int SearchServer { get; }

    }

}
