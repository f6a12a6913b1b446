/*
 * Gain parameter, its adjustment handlers, and a method that attaches a switch parameter.
 */
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal interface IGainControl
    {
        GainDeviceParameter Gain { get; }

        IEnumerable<GainAdjustmentHandler> GainAdjustmentHandlers { get; }

        void AttachSwitch(SwitchDeviceParameter switchParameter);
    }
}
