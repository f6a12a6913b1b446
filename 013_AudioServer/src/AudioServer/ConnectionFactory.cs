/*
 * Hands out ILabelsFormat objects that read a format's display name and its per-component short
 * and full labels from AudioUtils.Format. GetLabellerForFormat looks up the id and returns null
 * for an unknown id. Otherwise it creates one OutlineProvider per format on first request and
 * caches it, so later calls for the same format get the same instance.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.Common;

namespace AudioServer
{
    /// <summary>
    /// Provides name lists for native format components.
    /// </summary>
    internal class ConnectionFactory : IProvidesFormatLabellers
    {
        sealed class OutlineProvider : ILabelsFormat
        {
            public OutlineProvider(AudioUtils.Format labelledFormat)
            {
                PriroraAssert.Assert(labelledFormat != null, "labelledFormat != null");

                this.labelledFormat = labelledFormat;
            }

            string ILabelsFormat.FormatLabel => labelledFormat.DisplayName;

            /// <summary>
            /// Each read builds a new array in the order FormatComponents enumerates, so callers
            /// may change the result without affecting the format.
            /// </summary>
            string[] ILabelsFormat.ComponentLabels => labelledFormat.FormatComponents.Select(component => component.Label).ToArray();
            string[] ILabelsFormat.ComponentFullLabels => labelledFormat.FormatComponents.Select(component => component.FullLabel).ToArray();

            private readonly AudioUtils.Format labelledFormat;
        }

        private readonly Dictionary<AudioUtils.Format, OutlineProvider> labellers = new Dictionary<AudioUtils.Format, OutlineProvider>();

        ILabelsFormat IProvidesFormatLabellers.GetLabellerForFormat(FormatId id)
        {
            var format = AudioUtils.Format.FindById(id);
            if (format == null)
            {
                return null;
            }

            // The lock keeps concurrent first requests from corrupting the Dictionary or creating
            // two providers for one format.
            lock (labellers)
            {
                OutlineProvider provider;
                if (!labellers.TryGetValue(format, out provider))
                {
                    labellers[format] = provider = new OutlineProvider(format);
                }
                return provider;
            }
        }
    }
}
