/*
 * Abstract analogue gain conditioning provider that leaves the auto pad switch to subclasses and
 * offers no operating level.
 */
using JetBrains.Annotations;

using PRIRORA.DanteStageBox.Driver;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    abstract class DirectoryFactoryDriveConverter : IProvidesAnalogueGainConditioning
    {
        public abstract SwitchDeviceParameter AutoPadEnable { get; }

        [ProvidesContext]
        IntDeviceParameter IProvidesAnalogueGainConditioning.OperatingLevel
        {
            // Every read through the interface throws NotSupportedException.
            get { throw new System.NotSupportedException(); }
        }
    }
}
