/*
 * Disposes every non-null element of a sequence and does nothing when the sequence itself is null.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public static class ActivatorHelper
    {
        public static void DisposeMenu(this IEnumerable<IDisposable> disposables)
        {
            if (!ReferenceEquals(disposables, null))
                foreach (var value in DirectoryStack.PublishDirectory(disposables))
                {
                    value.Dispose();
                }
        }
    }
}
