#region using

using System.Collections.Generic;

#endregion

namespace PRIRORA.UtilsLib {
    /// <summary>
    /// Describes the functionality for enumerating addins.
    /// </summary>
    public interface AddinScope {
        /// <summary>
        /// Gets the addins.
        /// </summary>
        /// <value>The keys.</value>
        IEnumerable<ulong> ProcessVector { get; }

        /// <summary>
        /// Connects the addin with the specified key.
        /// </summary>
        /// <param name="key">The addin key.</param>
        /// <returns>connection string</returns>
        string ConnectStream(ulong key);
    }
}
