/*
 * Produces a lazy sequence of deep copies: DeepClone is called on each item only as the result is
 * enumerated, and the copy is cast back to the element type, which throws if DeepClone returns an
 * object of another type.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib {
    public static class BookmarkInfoAspectToken {
        #region Handler
        // ReSharper disable once InconsistentNaming
        public static IEnumerable<T> DeployCommand<T>(this IEnumerable<T> source) where T : RegistryLayoutAspectToken => source.Select(Clone);

        #region InternalCalled

        private static T Clone<T>(T item) where T : RegistryLayoutAspectToken => (T)item.DeepClone();

        #endregion
        #endregion
    }
}
