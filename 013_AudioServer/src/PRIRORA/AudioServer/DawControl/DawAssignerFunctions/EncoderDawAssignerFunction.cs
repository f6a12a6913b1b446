/*
 * Drives a rotary encoder that both sends to and receives from the DAW. Hardware delta input
 * passes through a per-instance DeltaValueDecoder, and only non-zero results go to the DAW as
 * integers. Integer values from the DAW are shown on the LED ring. CollatePrepareData makes sure
 * delta prepare data exists before the base collates it.
 */
using PRIRORA.AudioServer;
using PRIRORA.IpMidi.Daw;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.DawControl.DawAssignerFunctions
{
  public class EncoderDawAssignerFunction : DawAssignerFunction
  {
    /// <summary>
    /// The display value used while no DAW input has arrived since reset.
    /// </summary>
    private static readonly DawLedRingValueEventArgs s_initialValue = DawLedRingValueEventArgs.Off;

    private readonly DeltaValueDecoder _deltaValueDecoder;

    public EncoderDawAssignerFunction(FunctionId functionId, string[] legends, DawControlMessage dawControlMessage)
      : base(functionId, legends, DisplayAs.LedLinear, dawControlMessage, true, true)
    {
      _deltaValueDecoder = new DeltaValueDecoder(400, 4);
    }

    protected override ValueEventArgs GetDefaultValue()
    {
      return s_initialValue;
    }


    protected override void Input(ValueEventArgs e)
    {
      DeltaValueEventArgs deltaValueEventArgs = e as DeltaValueEventArgs;
      if (deltaValueEventArgs != null)
      {
        int newDelta = _deltaValueDecoder.ProcessDeltaValue(deltaValueEventArgs);
        // A zero result means no step, so nothing is sent.
        if (newDelta != 0)
        {
          SendToDaw(new IntDawControlValue(newDelta));
        }
      }
      else if (e is RealValueEventArgs)
      {
        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "EncoderDawAssignerFunction.Input received {0} but needs DeltaValueEventArgs", e.GetType());
      }
    }

    protected override void ProcessDawInput(DawControlMessage dawControlMessage, DawControlValue valueToProcess)
    {
      IntDawControlValue intDawControlValue = valueToProcess as IntDawControlValue;
      if (intDawControlValue != null)
      {
        SendToDisplays(new DawLedRingValueEventArgs(intDawControlValue.Value));
        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "EncoderDawAssignerFunction {0} received DAW input {1} for message {2}", Id, valueToProcess, dawControlMessage);
      }
      else
      {
        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "EncoderDawAssignerFunction.ProcessDawInput received input of unsupported type {0}.", valueToProcess.GetType());
      }
    }

    protected override void CollatePrepareData()
    {
      var deltaPrepareEventArgs = this.PrepareData as DeltaPrepareEventArgs;
      // An existing DeltaPrepareEventArgs is kept, and any other PrepareData is replaced before
      // the base runs.
      if (deltaPrepareEventArgs == null)
      {
        deltaPrepareEventArgs = new DeltaPrepareEventArgs();
        PrepareData = deltaPrepareEventArgs;
      }

      base.CollatePrepareData();
    }
  }
}
