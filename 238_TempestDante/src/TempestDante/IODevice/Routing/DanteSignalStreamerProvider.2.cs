/*
 * Exports through MEF an IProvidesDanteDeviceSignalStreamer whose SignalStreamer is the
 * DanteAudioSignalStreamer passed to its importing constructor.
 */
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.DanteRouting;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice.Routing
{
  [Export(typeof(IProvidesDanteDeviceSignalStreamer))]
  sealed class DanteSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
  {
    [ImportingConstructor]
    DanteSignalStreamerProvider(DanteAudioSignalStreamer streamer)
    {
      SignalStreamer = streamer;
    }

    /// <summary>
    /// Set only by the constructor; the private setter stops callers from replacing it.
    /// </summary>
    public IStreamsSignalTypes SignalStreamer { get; private set; }
  }
}
