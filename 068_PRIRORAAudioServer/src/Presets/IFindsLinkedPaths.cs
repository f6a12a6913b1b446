/*
 * Contract for getting the paths linked to a path within given processing sections, with an
 * optional concatenated result and input origin id.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Presets
{
    public interface IFindsLinkedPaths
    {
        IReadOnlyList<RegularAndRegularity> GetLinkedPaths(RegularAndRegularity path, IReadOnlyList<ProcessingSection> processingSections, bool returnConcatenatedList = true, int? inputOriginId = null);
    }
}
