namespace PRIRORA.UtilsLib
{
    using System.Collections.Generic;

    /// <summary>
    /// Provides identifiers and their text form.
    /// </summary>
    public interface IIdentifierSource
    {
        /// <summary>
        /// Gets the sequence of identifiers.
        /// </summary>
        IEnumerable<ulong> Estimator { get; }

        /// <summary>
        /// Returns the text for a given identifier.
        /// </summary>
        /// <param name="id">the identifier.</param>
        /// <returns>the text for the identifier.</returns>
        string CheckConsistency(ulong id);
    }
}
