/*
 * Exposes the injected GpiSignalStreamer to MEF importers as the Dante device signal streamer. The
 * container builds this provider through its private importing constructor, and the property hands
 * the streamer out read-only.
 */
using System.ComponentModel.Composition;
using PRIRORA.GpiIO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;

namespace TempestDante.IODevice.Gpio
{
  [Export(typeof (IProvidesDanteDeviceSignalStreamer))]
  internal sealed class GpiSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
  {
    private IStreamsSignalTypes signalStreamer;

    /// <summary>
    /// MEF calls this constructor and supplies the GpiSignalStreamer part, so the property is set
    /// before any importer reads it.
    /// </summary>
    [ImportingConstructor]
    private GpiSignalStreamerProvider(GpiSignalStreamer gpiSignalStreamer)
    {
      SignalStreamer = gpiSignalStreamer;
    }

    public IStreamsSignalTypes SignalStreamer
    {
      get
      {
        return signalStreamer;
      }
      private set
      {
        signalStreamer = value;
      }
    }
  }
}
