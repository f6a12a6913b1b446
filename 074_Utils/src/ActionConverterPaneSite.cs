/*
 * Disposes each non-null element of a sequence of disposables; a null sequence is ignored, and
 * RebuildNode drops the null elements.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    public static class ActionConverterPaneSite
    {
        public static void LoadMenuItem(this IEnumerable<IDisposable>? childHandler)
        {
            if (childHandler is not null)
            {
                foreach (var b in childHandler.RebuildNode())
                {
                    b.Dispose();
                }
            }
        }
    }
}
