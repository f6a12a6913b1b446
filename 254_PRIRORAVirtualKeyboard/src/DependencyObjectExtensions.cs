using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PRIRORA.VirtualKeyboard
{
    /// <summary>
    /// Provides useful extension methods for all classes derived from <see cref="DependencyObject"/>.
    /// </summary>
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Gets all visual child objects of a <see cref="DependencyObject"/> of the specified type.
        /// </summary>
        ///
        /// <typeparam name="T">The type of the visual children to get from the visual tree.</typeparam>
        /// <param name="depObj">The parent object from where start searching its child objects.</param>
        public static IEnumerable<T> GetVisualChildren<T>(this DependencyObject depObj) where T : DependencyObject
        {
            // A null root yields an empty sequence rather than throwing, so callers can enumerate
            // without a null check.
            if (depObj is null)
            {
                yield break;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                // A matching child is yielded before its own descendants, so results come in
                // depth-first pre-order.
                if (child is T matchingChild)
                {
                    yield return matchingChild;
                }

                // Recursion continues below a match too, so nested instances of T are also
                // returned.
                foreach (T nestedMatchingChild in child.GetVisualChildren<T>())
                {
                    yield return nestedMatchingChild;
                }
            }
        }
    }
}
