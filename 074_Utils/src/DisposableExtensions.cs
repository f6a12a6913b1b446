namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///   Extension methods for IEnumerable objects.
    /// </summary>
    public static class DisposableExtensions
    {
        /// <summary>
        /// Calls the Dispose method for each item in the IEnumerable.
        /// </summary>
        /// <param name="items">
        /// Enumerable of disposable objects.
        /// </param>
        public static void DisposeAll(this IEnumerable<IDisposable> items)
        {
            if (items != null)
            {
                // A null collection is silently ignored, and so are null elements.
                foreach (IDisposable disposable in EnumerableExtensions.WhereNotNull<IDisposable>(items))
                {
                    disposable.Dispose();
                }
            }
        }
    }
}
