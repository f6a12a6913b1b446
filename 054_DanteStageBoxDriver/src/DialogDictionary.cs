using System;

using TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Base class for IO collections that provide an auto pad enable parameter.
    /// </summary>
    internal abstract class DialogDictionary : IProvidesAnalogueGainConditioning
    {
        /// <summary>
        /// Holds no state; subclasses supply only AutoPadEnable.
        /// </summary>
        protected DialogDictionary()
        {
        }


        #region IProvidesAnalogueGainConditioning Members

        /// <summary>
        /// Explicit implementation, so the property is reachable only through the interface and
        /// always throws; callers such as ProcessIcon that read OperatingLevel cannot be given this
        /// type.
        /// </summary>
        IntDeviceParameter IProvidesAnalogueGainConditioning.OperatingLevel
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public abstract SwitchDeviceParameter AutoPadEnable { get; }

        #endregion
    }
}
