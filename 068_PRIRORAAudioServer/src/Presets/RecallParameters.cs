/*
 * Carries the target paths, the processing sections and an optional input origin id for
 * RecallPreset, and asserts that both lists are non-null.
 */
using System.Collections.Generic;
using System.Text;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Presets
{
    public class RecallParameters
    {
        public RecallParameters(
            IReadOnlyList<RegularAndRegularity> paths,
            IReadOnlyList<ProcessingSection> processingSections,
            int? inputOriginId = null)
        {
            PriroraAssert.Assert(paths != null);
            PriroraAssert.Assert(processingSections != null);

            Paths = paths;
            ProcessingSections = processingSections;
            InputOriginId = inputOriginId;
        }

        public IReadOnlyList<RegularAndRegularity> Paths { get; }
        public IReadOnlyList<ProcessingSection> ProcessingSections { get; }
        /// <summary>
        /// Null means no origin; RecallPreset passes the value on to the linked path finder.
        /// </summary>
        public int? InputOriginId { get; }

        /// <summary>
        /// Writes one line per path, then a line for the sections, then the origin id or the text
        /// null.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            foreach (var regularAndRegularity in Paths) sb.AppendLine(regularAndRegularity.ToString());

            sb.AppendLine(ProcessingSections.AsString());
            sb.AppendLine(InputOriginId.HasValue ? InputOriginId.Value.ToString() : "null");
            return sb.ToString();
        }
    }
}
