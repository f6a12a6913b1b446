using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.AudioServer.Common.AudioUtils {
    /// <summary>
    /// Builds per-component label arrays for a format.
    /// </summary>
    public static class FormatComponentLabeller {
        /// <summary>
        /// label caching, used by GetBlankComponentLabels
        /// </summary>
        private static readonly Dictionary<int, string[]> componentLabels = new Dictionary<int, string[]>();

        /// <summary>
        /// Protect access to the cache
        /// </summary>
        private static readonly object syncObject = new object();

        /// <summary>
        /// Get a string per format component, assuming they are in order. The strings are provided by labelFunc
        /// </summary>
        /// <param name="format"></param>
        /// <param name="labelFunc"></param>
        /// <returns></returns>
        public static string[] GetComponentLabels(Format format, Func<FormatComponent, string> labelFunc) {
            // Labels follow component order, so index i labels component i.
            IReadOnlyList<FormatComponent> formatComponents = format.FormatComponents;
            int numLabels = formatComponents.Count;
            string[] labels = new string[numLabels];
            for (int i = 0; i < numLabels; i++) {
                FormatComponent formatComponent = formatComponents[i];
                // A null component gets an empty label rather than a call to labelFunc.
                labels[i] = formatComponent == null ? string.Empty : labelFunc(formatComponent);
            }

            return labels;
        }

        /// <summary>
        /// Get a set of blank labels for a given number of components.
        /// </summary>
        /// <param name="numComponents"></param>
        /// <returns></returns>
        public static string[] GetBlankComponentLabels(int numComponents) {
            // Cached arrays are keyed by component count, so each count allocates its template
            // once.
            string[] blankLabels;
            lock (syncObject) {
                if (!componentLabels.TryGetValue(numComponents, out blankLabels)) {
                    blankLabels = Enumerable.Repeat(string.Empty, numComponents).ToArray();
                    componentLabels[numComponents] = blankLabels;
                }
            }

            // A copy is returned so a caller writing into the array cannot corrupt the shared
            // cached template.
            return blankLabels.ToArray(); // We can return a copy of the array. Trivial processing
        }
    }
}
