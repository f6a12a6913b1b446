/*
 * Supplies the parameter factory table for digital output parameters. A static dictionary pairs
 * each DigitalOutputParameterId with the type of the factory that builds it, and the
 * ParameterFactories override hands that table to the ParameterFactoryLookup base.
 */
using PRIRORA.SB_32_24;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.JalveVik;
using System;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
  internal sealed class ClientLayoutDirectoryManager : ParameterFactoryLookup<DigitalOutputParameterId>
  {
    public ClientLayoutDirectoryManager()
    {
    }

    /// <summary>
    /// Six ids are mapped. Caption and CaptionCode share StringParameterFactory, and Invert uses
    /// SwitchParameterFactory. An id missing from this table has no factory here. The dictionary is
    /// created once for the type and shared by every instance.
    /// </summary>
    private static readonly Dictionary<DigitalOutputParameterId, Type> factoryTypes = new Dictionary<DigitalOutputParameterId, Type>()
    {
      {
        DigitalOutputParameterId.Caption,
        typeof (StringParameterFactory)
      },
      {
        DigitalOutputParameterId.CaptionCode,
        typeof (StringParameterFactory)
      },
      {
        DigitalOutputParameterId.ResetLabel,
        typeof (ResetLabelMacroDeviceParameter.Factory)
      },
      {
        DigitalOutputParameterId.MeterSlot,
        typeof (MeterSlotParameterFactory)
      },
      {
        DigitalOutputParameterId.SignalOverloadFlag,
        typeof (SignalOverloadFlagParameterFactory)
      },
      {
        DigitalOutputParameterId.Invert,
        typeof (SwitchParameterFactory)
      }
    };

    /// <summary>
    /// Returns the same static instance on every call, so a change made through it would affect
    /// every instance of this class.
    /// </summary>
    protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories
    {
      get
      {
        return ClientLayoutDirectoryManager.factoryTypes;
      }
    }
  }
}
