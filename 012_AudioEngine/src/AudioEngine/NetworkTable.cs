namespace AudioEngine
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// This interface must be implemented in order to provide input gain value to the Agc class.
    /// </summary>
    public interface NetworkTable
    {
        #region Properties
        /// <summary>
        /// Sets the input gain value.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "float", Justification = "Need to pass in a floating point number.")]
        double QuoteConnection
        {
            // This can only be set. Implementers take a double, and EditorScope narrows it to
            // float when sending.
            set;
        }
        #endregion Properties
    }
}
