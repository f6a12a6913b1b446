/*
 * Carries an enum-valued control between the assigner and the DAW, with direction and all-ports
 * sending chosen per instance. Enum input from the assigner is wrapped as an EnumDawControlValue
 * and sent, and matching values from the DAW are shown as enum display values. The valid entries
 * and the default are fixed at construction, and the valid entries reach the hardware through the
 * prepare data.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioServer;
using PRIRORA.IpMidi.Daw;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.DawControl.DawAssignerFunctions
{
  public class EnumDawAssignerFunction<TEnum> : DawAssignerFunction
    where TEnum : struct, IConvertible
  {
    /// <summary>
    /// May be null, and in that case it is passed on unchanged to the prepare data.
    /// </summary>
    private readonly TEnum[] _validEnumEntries;
    private readonly TEnum _initialValue;

    public EnumDawAssignerFunction(FunctionId functionId, string[] legends, DawControlMessage dawControlMessage, bool sendsToDaw, bool receivesFromDaw, bool sendOnAllPorts = false, TEnum[] validEnumEntries = null, TEnum? defaultValue = null)
      : base(functionId, legends, DisplayAs.LedLinear, dawControlMessage, sendsToDaw, receivesFromDaw, sendOnAllPorts)
    {
      _validEnumEntries = validEnumEntries;
      // Without a default, _initialValue stays default(TEnum), which is the zero-valued member.
      if (defaultValue.HasValue)
        _initialValue = defaultValue.Value;
    }

    protected override ValueEventArgs GetDefaultValue()
    {
      return new EnumValueEventArgs<TEnum>(_initialValue);
    }

    protected override void Input(ValueEventArgs e)
    {
      // Input of any other type is ignored without a trace.
      EnumValueEventArgs<TEnum> enumValueEventArgs = e as EnumValueEventArgs<TEnum>;
      if (enumValueEventArgs != null)
      {
        SendToDaw(new EnumDawControlValue<TEnum>(enumValueEventArgs.EnumValue));
      }
    }

    protected override void ProcessDawInput(DawControlMessage dawControlMessage, DawControlValue valueToProcess)
    {
      EnumDawControlValue<TEnum> enumDawControlValue = valueToProcess as EnumDawControlValue<TEnum>;
      if (enumDawControlValue != null)
      {
        SendToDisplays(new EnumValueEventArgs<TEnum>(enumDawControlValue.Value));
        s_trace.TraceEvent(TraceEventType.Verbose, 0, "EnumDawAssignerFunction {0} received DAW input {1} for message {2}", Id, valueToProcess, dawControlMessage);
      }
      else
      {
        s_trace.TraceEvent(TraceEventType.Error, 0, "EnumDawAssignerFunction.ProcessDawInput received input of unsupported type {0}.", valueToProcess.GetType());
      }
    }

    protected override void CollatePrepareData()
    {
      // Reuses existing enum prepare data of the same TEnum, otherwise replaces it, and sets the
      // valid entries before the base collates.
      EnumPrepareEventArgs<TEnum> enumPrepareEventArgs = this.PrepareData as EnumPrepareEventArgs<TEnum>;
      if (enumPrepareEventArgs == null)
      {
        enumPrepareEventArgs = new EnumPrepareEventArgs<TEnum>();
        PrepareData = enumPrepareEventArgs;
      }
      enumPrepareEventArgs.ValidEnumEntries = _validEnumEntries;

      base.CollatePrepareData();
    }

  }
}
