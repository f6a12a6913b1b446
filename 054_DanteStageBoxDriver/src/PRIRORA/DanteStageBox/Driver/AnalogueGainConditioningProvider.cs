/*
 * Abstract base for gain-conditioning providers. Subclasses supply only the auto-pad switch, and
 * the operating level is not offered at all.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class AnalogueGainConditioningProvider : IProvidesAnalogueGainConditioning
    {
        #region Construction/destruction

        protected AnalogueGainConditioningProvider()
        {
        }

        #endregion

        #region Functionality
        #region Implementation of IProvidesAnalogueGainConditioning

        public abstract TempestDante.IODevice.Control.SwitchDeviceParameter AutoPadEnable { get; }

        /// <summary>
        /// Reading OperatingLevel through the interface always throws NotSupportedException, so
        /// code that asks a derived provider for its operating level fails.
        /// </summary>
        TempestDante.IODevice.Control.IntDeviceParameter IProvidesAnalogueGainConditioning.OperatingLevel => throw new NotSupportedException();

        #endregion
        #endregion
    }
}
