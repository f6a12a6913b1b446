/*
 * Abstract gain-conditioning provider whose subclasses supply only the auto-pad enable switch;
 * reading OperatingLevel through the interface throws NotSupportedException.
 */
using System;
using JetBrains.Annotations;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class AutoPadGainConditioning : IProvidesAnalogueGainConditioning
    {
        [NotNull]
        public abstract SwitchDeviceParameter AutoPadEnable { get; }

        #region IProvidesAnalogueGainConditioning Members

        IntDeviceParameter IProvidesAnalogueGainConditioning.OperatingLevel => throw new NotSupportedException();

        #endregion
    }
}
