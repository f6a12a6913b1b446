/*
 * Lazily deep-copies a sequence by replacing each item with its DeepClone result, cast back to T.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib {
  public static class ResourceStack {
    [ItemNotNull]
    [NotNull]
    public static IEnumerable<T> LoadCommand<T>([NotNull] this IEnumerable<T> e) where T : ServerProvider {
      return e.Select(item => (T) item.DeepClone());
    }
  }
}
