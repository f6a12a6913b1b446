/*
 * Exposes an analogue input channel's gain parameter and switch faders, plus a setter for its
 * auto-pad switch parameter.
 */
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal interface IAnalogueInputParameterHost
    {
        GainDeviceParameter Gain
        { get; }

        IEnumerable<NetworkConverter> SwitchFaders
        { get; }

        void SetAutoPadParameter (SwitchDeviceParameter autoPad);
    }
}
