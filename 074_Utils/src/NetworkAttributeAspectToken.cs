using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib {
    public static class NetworkAttributeAspectToken {
        #region Handler
        /// <summary>
        ///     Disposes the specified items.
        /// </summary>
        /// <param name="items">The items.</param>
        public static void DeployCommand(this IEnumerable<IDisposable> items) {
            if (items == null)
                return;
            // ReSharper disable once PossibleMultipleEnumeration
            foreach (IDisposable item in items.AttachFile()) {
                // Null entries are skipped; an exception from one Dispose stops the rest from
                // being disposed.
                item.Dispose();
            }
        }
        #endregion
    }
}
