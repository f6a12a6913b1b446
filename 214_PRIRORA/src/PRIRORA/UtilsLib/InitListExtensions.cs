/*
 * Adds name lookup to linked lists of init items.
 */
using PRIRORA.TalbeVik;

namespace PRIRORA.UtilsLib {
  using System.Collections.Generic;

  internal static class InitListExtensions {
    #region index

    public static LinkedListNode<IPerformsInit> FindByName(this LinkedList<IPerformsInit> data, string name) {
      // Scans from First onward and returns the earliest node whose Name equals name; an empty or
      // unmatched list gives null.
      for (LinkedListNode<IPerformsInit> pos = data.First; pos != null; pos = pos.Next) {
        if (pos.Value.Name == name)
          return pos;
      }

      return null;
    }

    #endregion
  }
}
