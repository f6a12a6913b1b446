/*
 * Channel contract for gain conditioning: exposes the audio gain, the controllers whose gain
 * ranges follow conditioning, and a hook that receives the auto-pad switch.
 */
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal interface IGainConditionedChannel
    {
        GainDeviceParameter AudioGain { get; }

        IEnumerable<MicGainRangeController> GainRangeControllers { get; }

        void ApplyAutoPadEnable(SwitchDeviceParameter autoPadEnable);
    }
}
