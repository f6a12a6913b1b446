/*
 * Declares a gain-conditioning source whose auto-pad switch is left to subclasses and whose
 * operating level always throws NotSupportedException.
 */
using System;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    abstract class AutoPadGainConditioning : IProvidesAnalogueGainConditioning
    {
        public abstract SwitchDeviceParameter AutoPadEnable { get; }

        IntDeviceParameter IProvidesAnalogueGainConditioning.OperatingLevel => throw new NotSupportedException();
    }
}
