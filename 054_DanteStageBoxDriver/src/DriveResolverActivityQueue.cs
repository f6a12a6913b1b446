/*
 * Abstract gain-conditioning provider that leaves AutoPadEnable to derived types; reading
 * OperatingLevel through the interface throws NotSupportedException, so PublishDeployment, which
 * reads it, fails for such a provider.
 */
using System;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class DriveResolverActivityQueue : IProvidesAnalogueGainConditioning
    {
        public abstract SwitchDeviceParameter AutoPadEnable { get; }

        IntDeviceParameter IProvidesAnalogueGainConditioning.OperatingLevel
            => throw new NotSupportedException();
    }
}
