/*
 * Abstract gain-conditioning source that leaves AutoPadEnable to subclasses. Reading
 * OperatingLevel through the interface throws NotSupportedException, so PublishLine throws for
 * this source once any channel yields a handler.
 */
using System;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver;

internal abstract class ImageDesignerMethodTree : IProvidesAnalogueGainConditioning
{
    public abstract SwitchDeviceParameter AutoPadEnable { get; }

    PRIRORA.TempestDante.IODevice.Control.IntDeviceParameter IProvidesAnalogueGainConditioning.OperatingLevel
    {
        get
        {
            throw new NotSupportedException();
        }
    }
}
