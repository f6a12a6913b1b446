/*
 * Hands the container-supplied GpiSignalStreamer to consumers that import
 * IProvidesDanteDeviceSignalStreamer, exposing it through the SignalStreamer property.
 */
using System.ComponentModel.Composition;
using PRIRORA.GpiIO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;

namespace TempestDante.IODevice.Gpio
{
   [Export(typeof(IProvidesDanteDeviceSignalStreamer))]
   sealed class GpiSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
   {
      [ImportingConstructor]
      GpiSignalStreamerProvider(GpiSignalStreamer signalStreamer)
      {
         SignalStreamer = signalStreamer;
      }

      public IStreamsSignalTypes SignalStreamer { get; private set; }
   }
}
