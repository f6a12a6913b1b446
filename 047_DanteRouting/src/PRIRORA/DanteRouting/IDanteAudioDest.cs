using PRIRORA.DanteDotNet.Routing;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Represents a sink for Dante audio.
    /// </summary>
    public interface IDanteAudioDest : IRoutable, IIndexed<int>
    {
        /// <summary>
        /// Gets the I/O Net I/O for which this is a Dante receiver channel.
        /// </summary>
        RxChannel RxChannel { get; }
    }
}
