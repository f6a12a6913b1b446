/*
 * A switch-and-LED assigner function that forwards sendOnAllPorts and lightWhilstPressed, which
 * defaults to true, around the fixed flags true and false.
 */
using PRIRORA.AudioServer;
using PRIRORA.IpMidi.Daw;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.DawControl.DawAssignerFunctions
{
  public class SwitchDawAssignerFunction : SwitchLedDawAssignerFunction
  {
    public SwitchDawAssignerFunction(FunctionId functionId, string[] legends, DawControlMessage dawControlMessage, bool sendOnAllPorts = false, bool lightWhilstPressed = true)
       : base(functionId, legends, dawControlMessage, sendOnAllPorts, true, false, lightWhilstPressed)
    {
    }
  }
}
