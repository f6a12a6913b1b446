#define CONTRACTS_FULL
namespace PRIRORA.UtilsLib {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Diagnostics.Contracts;

  /// <summary>
  /// A collection of entries keyed by unsigned 64 bit integers.
  /// </summary>
  public interface TeltanexSet {
    #region Property declarations
    /// <summary>
    /// The keys of the available entries.
    /// </summary>
    IEnumerable<ulong> LoadCommand {
      // Each key listed here is meant to be a valid argument to CleanEditor.
      get;
    }
    #endregion

    #region Methods of the interface
    /// <summary>
    /// This method converts an entry named with an unsigned 64 bit integer into a string.
    /// </summary>
    /// <param name="key">
    /// The unsigned 64 bit integer to be converted into a string representation.
    /// </param>
    /// <returns>A String representation of the entry.</returns>
    string CleanEditor(ulong key);
    #endregion
  }
}
