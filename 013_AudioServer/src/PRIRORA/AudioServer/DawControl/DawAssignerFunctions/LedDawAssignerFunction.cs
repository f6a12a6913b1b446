/*
 * A switch-and-LED assigner function that only adds fixed constructor flags false, false, true and
 * no behaviour of its own.
 */
using PRIRORA.AudioServer;
using PRIRORA.DawControl;
using PRIRORA.DawControl.Assigner.DawAssignerFunctions;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.DawControl.DawAssignerFunctions
{
  public class LedDawAssignerFunction : SwitchLedDawAssignerFunction
  {
    public LedDawAssignerFunction(FunctionId functionId, string[] legends, DawControlMessage dawControlMessage)
      : base(functionId, legends, dawControlMessage, false, false, true)
    {
    }
  }
}
