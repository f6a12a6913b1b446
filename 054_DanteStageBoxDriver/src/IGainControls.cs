namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.TempestDante.IODevice.Control;
    using System.Collections.Generic;

    /// <summary>
    /// Encapsulates behavior and state exposed as gain controls for a device.
    /// </summary>
    internal interface IGainControls
    {
        /// <summary>
        /// Gets the gain parameter of the device.
        /// </summary>
        GainDeviceParameter Gain { get; }
        /// <summary>
        /// Gets the gain adjustment actions defined by the device.
        /// </summary>
        IEnumerable<GainAdjustmentHandler> GainAdjustmentHandlers { get; }

        /// <summary>
        /// Takes a switch parameter to attach to these gain controls; the attaching behaviour
        /// belongs to each implementing device.
        /// </summary>
        void AttachSwitch(SwitchDeviceParameter switchParameter);
    }
}
