/*
 * Hands out label sources for audio formats. A format id is resolved to a Format, and one
 * FormatLabeller per Format is created on first request and cached under a lock, so repeated
 * requests for the same format return the same object. Each labeller reads its labels from the
 * Format on every access rather than storing copies.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class FormatLabellersProvider : IProvidesFormatLabellers
    {
        /// <summary>
        /// Cache keyed by the resolved Format, not by id, and guarded by locking on the dictionary
        /// itself.
        /// </summary>
        private readonly Dictionary<Format, FormatLabeller>
            _labellersByFormat = new Dictionary<Format, FormatLabeller>();

        #region Implementation of IProvidesFormatLabellers

        ILabelsFormat IProvidesFormatLabellers.GetLabellerForFormat(FormatId formatId)
        {
            var audioFormat = Format.FindById(formatId);
            if (audioFormat == null)
            {
                // Unknown ids yield null and leave the cache untouched.
                return null;
            }

            lock (_labellersByFormat)
            {
                if (!_labellersByFormat.TryGetValue(audioFormat, out var labeller))
                {
                    // Created inside the lock, so two threads asking for the same new format still
                    // end up sharing one labeller.
                    _labellersByFormat[audioFormat] = labeller = new FormatLabeller(audioFormat);
                }

                return labeller;
            }
        }

        #endregion

        #region FormatLabeller class

        private sealed class FormatLabeller : ILabelsFormat
        {
            private readonly Format
                _labelledFormat;

            public FormatLabeller(Format labelledFormat)
            {
                PriroraAssert.Assert(labelledFormat != null, "labelledFormat != null");

                _labelledFormat = labelledFormat;
            }

            #region ILabelsFormat members

            string ILabelsFormat.FormatLabel
                => _labelledFormat.DisplayName;

            /// <summary>
            /// Builds a new array on every read, with one entry per format component in the
            /// Format's order.
            /// </summary>
            string[] ILabelsFormat.ComponentLabels
                => _labelledFormat.FormatComponents.Select(
                    fc => fc.Label).ToArray();

            string[] ILabelsFormat.ComponentFullLabels
                => _labelledFormat.FormatComponents.Select(
                    fc => fc.FullLabel).ToArray();

            #endregion
        }

        #endregion
    }
}
