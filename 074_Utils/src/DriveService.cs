namespace PRIRORA.UtilsLib {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Diagnostics.Contracts;

  /// <summary>This static class makes some methods available to collections.</summary>
  public static class DriveService {
    #region Public methods
    #region ICollection<D> extension
    /// <summary>Copies the elements of an enumerable to the end of a collection.</summary>
    /// <remarks>
    /// <para>
    /// This method loads the elements of source to the end of the collection. This helps
    /// shorten the code and avoid the unnecessary use of loops.
    /// </para>
    /// </remarks>
    /// <typeparam name="D">Type type of element held in the collection.</typeparam>
    /// <example>
    /// <code>
    /// ICollection&lt;Int&gt; one = ...;
    /// IEnumerable&lt;Int&gt; two = ...;
    /// one.LoadCommand(two);
    /// </code>
    /// </example>
    public static void LoadCommand<D>(this ICollection<D> collection, IEnumerable<D> source) {
      // Items are added one at a time in source order; a null source or collection throws, and
      // duplicates are added if the collection allows them.
      foreach (D item in source) {
        collection.Add(item);
      }
    }
    #endregion
    #endregion
  }
}
