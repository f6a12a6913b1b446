/*
 * Supplies the parameter factory table for digital input parameters. A static dictionary pairs
 * each DigitalInputParameterId with the type of the factory that builds it, and the
 * ParameterFactories override returns that table to the ParameterFactoryLookup base.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik;
using System;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
  internal sealed class RegistryServiceDirectoryManager : ParameterFactoryLookup<DigitalInputParameterId>
  {
    public RegistryServiceDirectoryManager()
    {
    }

    /// <summary>
    /// Eight ids are mapped. They match the first six entries of the compensated analogue input
    /// table, covering captions, reset label, meter slot, overload flag and phase, plus owner name
    /// and state. There are no gain, range, pad or latching flag entries, so those ids have no
    /// factory here. Unlike the digital output table, Phase takes the place of Invert and ownership
    /// is included.
    /// </summary>
    private static readonly Dictionary<DigitalInputParameterId, Type> factoryTypes = new Dictionary<DigitalInputParameterId, Type>()
    {
      {
        DigitalInputParameterId.Caption,
        typeof (StringParameterFactory)
      },
      {
        DigitalInputParameterId.CaptionCode,
        typeof (StringParameterFactory)
      },
      {
        DigitalInputParameterId.ResetLabel,
        typeof (ResetLabelMacroDeviceParameter.Factory)
      },
      {
        DigitalInputParameterId.MeterSlot,
        typeof (MeterSlotParameterFactory)
      },
      {
        DigitalInputParameterId.SignalOverloadFlag,
        typeof (SignalOverloadFlagParameterFactory)
      },
      {
        DigitalInputParameterId.Phase,
        typeof (SwitchParameterFactory)
      },
      {
        DigitalInputParameterId.OwnerName,
        typeof (OwnerNameDeviceParameter.Factory)
      },
      {
        DigitalInputParameterId.OwnerState,
        typeof (LocalOwnershipStateDeviceParameter.Factory)
      }
    };

    /// <summary>
    /// Returns the one static table, shared by every instance.
    /// </summary>
    protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories
    {
      get
      {
        return RegistryServiceDirectoryManager.factoryTypes;
      }
    }
  }
}
