/*
 * A shared MEF part that maps each provider in the inherited JoinAndTestStream sequence to that
 * provider's SignalStreamer.
 */
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class DanteSignalStreamers : NodeStreamStubLoader<IProvidesDanteDeviceSignalStreamer>
  {
    public IEnumerable<RoutingEngine.SolutionOptionsRegistryTree> SignalStreamers
    {
      // Select is lazy, so each enumeration reads JoinAndTestStream as it is at that moment.
      get { return JoinAndTestStream.Select(provider => provider.SignalStreamer); }
    }
  }
}
