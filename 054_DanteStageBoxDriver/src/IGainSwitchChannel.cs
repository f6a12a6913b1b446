/*
 * A channel exposing its gain parameter and gain adjustment handlers, to which a switch parameter
 * can be bound.
 */
using PRIRORA.TempestDante.IODevice.Control;
using System.Collections.Generic;

namespace PRIRORA.DanteStageBox.Driver
{
    internal interface IGainSwitchChannel
    {
        GainDeviceParameter Gain { get; }
        IEnumerable<GainAdjustmentHandler> GainAdjustmentHandlers { get; }
        void BindSwitch(SwitchDeviceParameter switchParameter);
    }
}
