using PRIRORA.DanteDotNet.Routing;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Represents a source of Dante audio.
    /// </summary>
    public interface IDanteAudioSource : IRoutable, IIndexed<int>
    {
        /// <summary>
        /// Gets the I/O Net I/O for which this is a Dante transmitter channel.
        /// </summary>
        TxChannel TxChannel { get; }
    }
}
