/*
 * Contract exposing the signal streamer for a Dante device.
 */
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.TempestDante.IODevice.Routing.Streaming
{
    public interface IProvidesDanteDeviceSignalStreamer
    {
        IStreamsSignalTypes SignalStreamer { get; }
    }
}
