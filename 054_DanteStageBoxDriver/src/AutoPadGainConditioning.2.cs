using PRIRORA.DanteStageBox.Driver;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Gain conditioning for devices that have an AutoPad switch but no operating level selector.
    /// </summary>
    internal abstract class AutoPadGainConditioning
        : IProvidesAnalogueGainConditioning
    {
        /// <summary>
        /// Empty protected constructor; derived types supply the AutoPad switch.
        /// </summary>
        protected AutoPadGainConditioning()
        {
        }

        /// <summary>
        /// State of the AutoPad switch.
        /// </summary>
        public abstract SwitchDeviceParameter AutoPadEnable { get; }

        /// <summary>
        /// State of the operating level switch.
        /// </summary>
        IntDeviceParameter IProvidesAnalogueGainConditioning.OperatingLevel
            => throw new System.NotSupportedException();
    }
}
