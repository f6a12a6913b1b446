using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// AutomatedGainChangeProgramme casts channels to this interface to reach the Gain parameter it
    /// sets.
    /// </summary>
    internal interface IGainChannel
    {
        /// <summary>
        /// Gets the gain parameter of this <see cref="IGainChannel"/>.
        /// </summary>
        GainDeviceParameter Gain { get; }

        /// <summary>
        /// Handlers which adjust the gain of this <see cref="IGainChannel"/>.
        /// </summary>
        IEnumerable<GainAdjustmentHandler> GainAdjustmentHandlers { get; }

        /// <summary>
        /// Registers a switch parameter with the gain control of this <see cref="IGainChannel"/>.
        /// </summary>
        /// <param name="gainSwitch">Switch parameter to register.</param>
        void RegisterGainSwitch(SwitchDeviceParameter gainSwitch);
    }
}
