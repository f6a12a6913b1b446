namespace PRIRORA.UtilsLib {
  using System;
  using System.Diagnostics.Contracts;

  /// <summary>
  /// This interface defines methods for loading items in a collection.
  /// </summary>
  /// <typeparam name="D">
  /// Defines the types of items held in the collection.
  /// </typeparam>
  public interface PaneCollection<out D> where D : class {
    #region Methods
    /// <summary>Attempts to load missing elements into the collection.</summary>
    /// <param name="method">
    /// Function that will be called by LoadCommand() to create missing elements
    /// in the collection.
    /// </param>
    /// <returns>Load operation status: True -> items loaded; False -> no items needed.</returns>
    bool LoadCommand(Action<D> method);

    /// <summary>Loads missing elements into the collection and returns a result.</summary>
    /// <param name="method">
    /// Function that will be called by LoadCommand() to create missing elements in the
    /// collection.
    /// </param>
    /// <returns>The result produced by the function.</returns>
    T0 LoadCommand<T0>(Func<D, T0> method);
    #endregion
  }
}
