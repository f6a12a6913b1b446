/*
 * Disposes each non-null element of a sequence in order; a null sequence does nothing, and an
 * exception from one Dispose stops the rest.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public static class FormLoader
    {
        public static void RebuildDeployment(this IEnumerable<IDisposable> disposables)
        {
            if (disposables != null)
            {
                foreach (var disposable in disposables.DisposeAspect())
                {
                    disposable.Dispose();
                }
            }
        }
    }
}
