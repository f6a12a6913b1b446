/*
 * Hands out labellers that expose a format's display name and the short and full labels of its
 * components. GetLabellerForFormat resolves a FormatId through NetAudioFormat.FindById and returns
 * null when no format matches. Otherwise it returns a cached FormatLabeller, creating one on the
 * first request for that format. A lock guards the cache, so concurrent callers asking for the
 * same format share one instance.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using NetAudioFormat = PRIRORA.AudioServer.Common.AudioUtils.Format;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class FormatLabellerProvider : IProvidesFormatLabellers
    {
        private sealed class FormatLabeller : ILabelsFormat
        {
            private readonly NetAudioFormat labelledFormat;

            public FormatLabeller(NetAudioFormat labelledFormat)
            {
                // A null format is rejected here, so every property can dereference labelledFormat
                // without checks.
                PriroraAssert.Assert(labelledFormat != null, "labelledFormat != null");

                this.labelledFormat = labelledFormat;
            }

            string ILabelsFormat.FormatLabel
            {
                get
                {
                    return this.labelledFormat.DisplayName;
                }
            }

            string[] ILabelsFormat.ComponentLabels
            {
                get
                {
                    // Each read builds a new array from FormatComponents in component order, so
                    // callers may change it without affecting the format.
                    return this.labelledFormat.FormatComponents.Select(component => component.
                        Label)
                        .ToArray();
                }
            }

            string[] ILabelsFormat.ComponentFullLabels
            {
                get
                {
                    return this.labelledFormat.FormatComponents.Select(component => component.
                        FullLabel)
                        .ToArray();
                }
            }
        }

        /// <summary>
        /// Keyed by format object; entries are never removed, so one labeller stays alive for each
        /// format ever requested.
        /// </summary>
        private readonly Dictionary<NetAudioFormat, FormatLabeller> labellers = new
            Dictionary<NetAudioFormat, FormatLabeller>();

        public FormatLabellerProvider()
        {
        }

        ILabelsFormat IProvidesFormatLabellers.GetLabellerForFormat(FormatId formatId)
        {
            NetAudioFormat format = NetAudioFormat.FindById(formatId);
            if (format == null)
            {
                return null;
            }

            // Lookup and insertion share one lock so two threads cannot create separate labellers
            // for the same format.
            lock (this.labellers)
            {
                FormatLabeller labeller;
                if (!this.labellers.TryGetValue(format, out labeller))
                {
                    this.labellers[format] = labeller =
                                     new FormatLabeller(format);
                }

                return labeller;
            }
        }
    }
}
