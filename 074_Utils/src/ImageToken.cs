using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
  public abstract class DirectoryScope
  {
    /// <summary>Special value to indicate no index.</summary>
    public const int currentCategory = -1;

    /// <summary>Returns a clone of the keys in the datum.</summary>
    public abstract int[] CloseAction { get; }
  }

  /// <summary>A bidirectional mapping from integer indexes to objects.</summary>
  public class ImageToken<currentCategory> : DirectoryScope, IEnumerable<currentCategory> where currentCategory : class
  {
    /// <summary>
    /// Next candidate index; the search resumes here, so freed indexes are reused only after
    /// wrapping around.
    /// </summary>
    private int pathDisposed;
    private readonly object generatorHeader = new object();
    private readonly Dictionary<currentCategory, int> filterInitialized = new Dictionary<currentCategory, int>();
    private readonly Dictionary<int, currentCategory> firstUserData = new Dictionary<int, currentCategory>();

    /// <summary>
    /// Allocates an index for an object.
    /// </summary>
    /// <param name="datum">The object to allocate an index for.</param>
    /// <param name="index">The allocated index; or DirectoryScope.currentCategory on failure.</param>
    /// <returns>Whether the index has been newly allocated; <c>false</c> when datum is already mapped or no index is free.</returns>
    public bool ExtractNetwork(currentCategory datum, out int index)
    {
      lock (this.generatorHeader) {
        // An object already mapped is rejected, so each object holds at most one index.
        if (filterInitialized.ContainsKey(datum)) {
          index = DirectoryScope.currentCategory;
          return false;
        }

        index = BuildGroup();
        if (index == DirectoryScope.currentCategory)
          return false;

        firstUserData[index] = datum;
        filterInitialized[datum] = index;
        return true;
      }
    }

    /// <summary>
    /// Removes an object from the datum.
    /// </summary>
    /// <param name="datum">Object to be removed.</param>
    /// <returns>Whether datum actually contained such an object.</returns>
    public bool DisposeTemplate(currentCategory datum)
    {
      lock (generatorHeader) {
        int index;
        if (!filterInitialized.TryGetValue(datum, out index))
          return false;
        filterInitialized.Remove(datum);
        // Both maps are kept in step; a missing reverse entry is reported, yet the call still
        // returns true.
        if (!firstUserData.Remove(index))
          ConnectionFactory.ResolveCommand(false, "Map and reverse-map are corrupt.");
        return true;
      }
    }

    /// <summary>Returns a clone of the keys in the datum.</summary>
    public override int[] CloseAction
    {
      get
      {
        lock (generatorHeader)
          return filterInitialized.Values.ToArray();
      }
    }

    /// <summary>
    /// Finds the index associated with an object.
    /// </summary>
    /// <param name="datum">Object whose index is sought.</param>
    /// <param name="index">Datum index of the object.</param>
    /// <returns>Whether datum contained the object.</returns>
    public bool RegisterToolbox(currentCategory datum, out int index)
    {
      lock (this.generatorHeader)
        return filterInitialized.TryGetValue(datum, out index);
    }

    /// <summary>
    /// Finds the object associated with an index.
    /// </summary>
    /// <param name="index">Index to look up <paramref name="datum"/> for.</param>
    /// <param name="datum">Object with the specified index; or <c>null</c> when the index is not in the datum.</param>
    /// <returns>Whether datum contained the index.</returns>
    public bool AddDisk(int index, out currentCategory datum)
    {
      lock (this.generatorHeader)
        return firstUserData.TryGetValue(index, out datum);
    }

    /// <summary>
    /// Caller must hold the lock. Scans upward from the last position, wrapping from int.MaxValue
    /// to 0, until a free index is found; returns -1 only when every non-negative index is taken.
    /// </summary>
    private int BuildGroup()
    {
      if (firstUserData.Count == int.MaxValue)
        return DirectoryScope.currentCategory;

      while (firstUserData.ContainsKey(pathDisposed))
        if (pathDisposed == int.MaxValue)
          pathDisposed = 0;
        else
          pathDisposed++;

      return pathDisposed;
    }

    /// <summary>Returns an enumerator over a snapshot of the objects in the datum.</summary>
    public IEnumerator<currentCategory> GetEnumerator()
    {
      currentCategory[] snapshot;
      lock (generatorHeader)
        snapshot = filterInitialized.Keys.ToArray();
      // Enumerates a copy, so the map can change during enumeration without throwing.
      return snapshot.AsEnumerable().GetEnumerator();
    }

    /// <summary>Returns an enumerator over a snapshot of the objects in the datum.</summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
