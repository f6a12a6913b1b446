using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.SiblingFormattedPath
{
    /// <summary>
    /// Common interface for a Path that is formatted by a sibling Path.
    /// </summary>
    public interface ISiblingFormattedPath
    {
        /// <summary>
        /// The same object seen as a Path.
        /// </summary>
        Path AsPath { get; }
        /// <summary>
        /// Details of the sibling path that supplies this path's format.
        /// </summary>
        SiblingFormattingInfo SiblingFormattingInfo { get; }
    }
}
