/*
 * Supplies the parameter factory table for compensated analogue input parameters. A static
 * dictionary pairs each CompensatedAnalogueInputParameterId with a factory type, and the
 * ParameterFactories override returns it to the ParameterFactoryLookup base. Its nineteen entries
 * repeat the caption, reset label, meter slot, overload flag, phase and ownership ids of the
 * digital input table and add mode, gain, range, pad, low cut, host access and compensation ids.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik;
using System;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
  internal sealed class ProjectSerializerDirectoryManager : ParameterFactoryLookup<CompensatedAnalogueInputParameterId>
  {
    public ProjectSerializerDirectoryManager()
    {
    }

    /// <summary>
    /// Gain, Range, PreGain and PreRange all use GainParameterFactory, while CompensatedGain and
    /// CompensatedRange use CompensatedGainParameterFactory, so the compensated ids are built by a
    /// different factory from the other four. Phase, Pad, LoCut and SafetyHostAccess are plain
    /// switches, and Mode has its own nested ParameterFactory. LatchingSignalOverloadFlag uses the
    /// latching flag factory, and the ordinary SignalOverloadFlag keeps its own factory. An id left
    /// out of this table has no factory here.
    /// </summary>
    private static readonly Dictionary<CompensatedAnalogueInputParameterId, Type> factoryTypes = new Dictionary<CompensatedAnalogueInputParameterId, Type>()
    {
      {
        CompensatedAnalogueInputParameterId.Caption,
        typeof (StringParameterFactory)
      },
      {
        CompensatedAnalogueInputParameterId.CaptionCode,
        typeof (StringParameterFactory)
      },
      {
        CompensatedAnalogueInputParameterId.ResetLabel,
        typeof (ResetLabelMacroDeviceParameter.Factory)
      },
      {
        CompensatedAnalogueInputParameterId.MeterSlot,
        typeof (MeterSlotParameterFactory)
      },
      {
        CompensatedAnalogueInputParameterId.SignalOverloadFlag,
        typeof (SignalOverloadFlagParameterFactory)
      },
      {
        CompensatedAnalogueInputParameterId.Phase,
        typeof (SwitchParameterFactory)
      },
      {
        CompensatedAnalogueInputParameterId.Mode,
        typeof (AnalogueInputModeDeviceParameter.ParameterFactory)
      },
      {
        CompensatedAnalogueInputParameterId.Gain,
        typeof (GainParameterFactory)
      },
      {
        CompensatedAnalogueInputParameterId.Range,
        typeof (GainParameterFactory)
      },
      {
        CompensatedAnalogueInputParameterId.Pad,
        typeof (SwitchParameterFactory)
      },
      {
        CompensatedAnalogueInputParameterId.LoCut,
        typeof (SwitchParameterFactory)
      },
      {
        CompensatedAnalogueInputParameterId.SafetyHostAccess,
        typeof (SwitchParameterFactory)
      },
      {
        CompensatedAnalogueInputParameterId.OwnerName,
        typeof (OwnerNameDeviceParameter.Factory)
      },
      {
        CompensatedAnalogueInputParameterId.OwnerState,
        typeof (LocalOwnershipStateDeviceParameter.Factory)
      },
      {
        CompensatedAnalogueInputParameterId.CompensatedGain,
        typeof (CompensatedGainParameterFactory)
      },
      {
        CompensatedAnalogueInputParameterId.PreGain,
        typeof (GainParameterFactory)
      },
      {
        CompensatedAnalogueInputParameterId.CompensatedRange,
        typeof (CompensatedGainParameterFactory)
      },
      {
        CompensatedAnalogueInputParameterId.PreRange,
        typeof (GainParameterFactory)
      },
      {
        CompensatedAnalogueInputParameterId.LatchingSignalOverloadFlag,
        typeof (LatchingFlagDeviceParameter.Factory)
      }
    };

    /// <summary>
    /// Returns the same static table on every call, shared by all instances of this class.
    /// </summary>
    protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories
    {
      get
      {
        return ProjectSerializerDirectoryManager.factoryTypes;
      }
    }
  }
}
