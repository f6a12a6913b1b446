using System;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    ///     Provide common behaviour for device objects that provide access to gain conditioning parameters.
    /// </summary>
    internal abstract class GainConditioningProvider : IProvidesAnalogueGainConditioning
    {
        #region Explicit Interface Properties

        /// <summary>
        /// Gain conditioning built on this base cannot supply an operating level. Code that reaches
        /// OperatingLevel through the interface gets a NotSupportedException.
        /// </summary>
        IntDeviceParameter IProvidesAnalogueGainConditioning.OperatingLevel
        {
            get
            {
                // Anything passed as the provider to ConfigureParameters must override this path,
                // because that method reads OperatingLevel.
                throw new NotSupportedException();
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the AutoPad enable parameter.
        /// </summary>
        /// <value>The AutoPad enable parameter.</value>
        public abstract SwitchDeviceParameter AutoPadEnable { get; }

        #endregion
    }
}
