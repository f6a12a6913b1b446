/*
 * Abstract gain-conditioning provider that leaves the auto-pad switch to subclasses and throws
 * NotSupportedException whenever its operating level is read through the interface.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System;
    using PRIRORA.DanteStageBox.Driver;
    using PRIRORA.TempestDante.IODevice.Control;

    internal abstract class NodeInvokerSymbolSite : IProvidesAnalogueGainConditioning
    {
        public abstract SwitchDeviceParameter AutoPadEnable { get; }

        IntDeviceParameter IProvidesAnalogueGainConditioning.OperatingLevel
        {
            get { throw new NotSupportedException(); }
        }
    }
}
