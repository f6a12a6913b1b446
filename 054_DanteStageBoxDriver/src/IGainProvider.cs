/*
 * Describes a gain source: its gain parameter, its adjustment handlers, and attaching a switch
 * parameter.
 */
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
  interface IGainProvider
  {
    GainDeviceParameter Gain { get; }
    IEnumerable<GainAdjustmentHandler> GainAdjustmentHandlers { get; }
    void AttachSwitch(SwitchDeviceParameter p);
  }
}
