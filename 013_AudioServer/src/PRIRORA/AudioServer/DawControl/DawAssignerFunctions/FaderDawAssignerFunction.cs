/*
 * Connects a motorised fader to the DAW. Real-valued movement is sent on the main message, touch
 * state is sent on TouchFader, and doubles from the DAW drive the motor display. The prepare data
 * fixes the travel range and the motormeter display mode.
 */
using System.Diagnostics;
using PRIRORA.IpMidi.Daw;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.DawControl.DawAssignerFunctions
{
  public class FaderDawAssignerFunction : DawAssignerFunction
  {
    private static readonly RealValueEventArgs s_initialValue = new RealValueEventArgs(0);

    /// <summary>
    /// TouchFader is registered for sending only, so touch is reported even when sendsToDaw is
    /// false, while its DAW replies are never handled.
    /// </summary>
    public FaderDawAssignerFunction(FunctionId functionId, string[] legends, DawControlMessage dawControlMessage, bool sendOnAllPorts = false, bool sendsToDaw = true, bool receivesFromDaw = true)
      : base(functionId, legends, DisplayAs.MotormeterLinear, dawControlMessage, sendsToDaw, receivesFromDaw, sendOnAllPorts)
    {
      // Allow fader touch messages to be sent to the DAW
      AddAdditionalMessageHandler(DawControlMessage.TouchFader, true, false);
    }

    protected override ValueEventArgs GetDefaultValue()
    {
      return s_initialValue;
    }

    /// <summary>
    /// Positions go to the main message and touch goes to TouchFader, and every other type is
    /// logged as an error.
    /// </summary>
    protected override void Input(ValueEventArgs e)
    {
      DawControlValue valueToSend;
      var realInput = e as RealValueEventArgs;
      if (realInput != null)
      {
        valueToSend = new DoubleDawControlValue(realInput.RealValue);
        SendToDaw(valueToSend);
        return;
      }

      var touchInput = e as TouchValueEventArgs;
      if (touchInput != null)
      {
        switch(touchInput.TouchValue)
        {
        case TouchEventType.IsTouched:
          valueToSend = BoolDawControlValue.True;
          break;
        case TouchEventType.IsNotTouched:
          valueToSend = BoolDawControlValue.False;
          break;
        // Any unrecognised touch state is sent as not touched.
        default:
          valueToSend = BoolDawControlValue.False;
          break;
        }
        SendToDaw(DawControlMessage.TouchFader, valueToSend);
        return;
      }

      s_trace.TraceEvent(TraceEventType.Error, 0, "FaderDawAssignerFunction.Input received {0} but needs RealValueEventArgs", e.GetType());
    }

    protected override void ProcessDawInput(DawControlMessage dawControlMessage, DawControlValue valueToProcess)
    {
      DoubleDawControlValue doubleDawControlValue = valueToProcess as DoubleDawControlValue;
      if (doubleDawControlValue != null)
      {
        RealValueEventArgs realValueEventArgs = new RealValueEventArgs(doubleDawControlValue.Value);
        SendToDisplays(realValueEventArgs);
        s_trace.TraceEvent(TraceEventType.Verbose, 0, "FaderDawAssignerFunction {0} received DAW input {1} for message {2}", Id, valueToProcess, dawControlMessage);
      }
      else
      {
        s_trace.TraceEvent(TraceEventType.Error, 0, "FaderDawAssignerFunction.ProcessDawInput received input of unsupported type {0}.", valueToProcess.GetType());
      }      
    }

    protected override void CollatePrepareData()
    {
      RealPrepareEventArgs realPrepareEventArgs = this.PrepareData as RealPrepareEventArgs;
      if (realPrepareEventArgs == null)
      {
        realPrepareEventArgs = new RealPrepareEventArgs();
        PrepareData = realPrepareEventArgs;
      }
      // These fixed values overwrite whatever travel range the prepare data held before.
      realPrepareEventArgs.TravelMin = -10000;
      realPrepareEventArgs.TravelMax = 10;
      realPrepareEventArgs.DisplayAs = DisplayAs.MotormeterLinear;

      base.CollatePrepareData();
    }
  }
}
