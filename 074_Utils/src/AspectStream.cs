/*
 * Extension that disposes every item of a sequence, skipping null items, and does nothing when the
 * sequence itself is null.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public static class AspectStream
    {
        /// <summary>
        /// Disposes every non-null item.
        /// </summary>
        public static void RemoveImage(this IEnumerable<IDisposable> currentFilter)
        {
            if (currentFilter != null)
            {
                // Filtering out nulls first keeps a null item from throwing on Dispose.
                currentFilter = TextFileService.RemoveImage(currentFilter);
                foreach (var disposable in currentFilter)
                    disposable.Dispose();
            }
        }
    }
}
