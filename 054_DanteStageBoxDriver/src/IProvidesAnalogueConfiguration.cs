/*
 * Internal contract through which a driver exposes its analogue operating-level parameter and trim
 * handlers, and takes a wide-bus enable switch.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System.Collections.Generic;

    using PRIRORA.TempestDante.IODevice.Control;

    internal interface IProvidesAnalogueConfiguration
    {
        #region Analogue operating level

        GainDeviceParameter AnalogueOperatingLevel { get; }

        #endregion

        #region Analogue trims

        IEnumerable<GainAdjustmentHandler> AnalogueTrims { get; }

        #endregion

        #region WideBus configuration

        /// <summary>
        /// The caller supplies the switch and nothing is returned, so any effect stays inside the
        /// implementer.
        /// </summary>
        void ConfigureWideBus(SwitchDeviceParameter wideBusEnable);

        #endregion
    }
}
