namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// This allows the user to interact when poorly detected bpms are recorded - either
    /// too fast (simple percussive), or too slow and steady (complex).
    /// </summary>
    public enum AutoBpmSignalType
    {
        /// <summary>
        /// SimplePercussive is 0 and is the default of an unset value. The trailing comments give
        /// the direction each type pushes the estimate.
        /// </summary>
        SimplePercussive, // want to count faster tempos than estimated
        Complex,          // ... slower
    }
}
