using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.RoutingEngine.Code;
using PRIRORA.RoutingEngine.DspInfo;
using PRIRORA.RoutingEngine.Enums;
using PRIRORA.RoutingEngine.Interrupts;
using PRIRORA.RoutingEngine.Parameters;
using PRIRORA.RoutingEngine.Source;

namespace AudioServer
{
  /// <summary>
  /// Accepts an integer paired with a DSP destination.
  /// </summary>
  internal interface PathTable
  {
    void IncreaseIcon(int activeSession, IDspDest parentLock);
  }
}
