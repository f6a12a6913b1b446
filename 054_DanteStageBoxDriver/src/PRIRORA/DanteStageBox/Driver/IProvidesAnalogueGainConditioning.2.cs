/*
 * Provider contract giving the auto-pad switch and the operating level that channels and gain
 * range controllers are conditioned with.
 */
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal interface IProvidesAnalogueGainConditioning
    {
        #region Setting and application of gain conditioning

        SwitchDeviceParameter AutoPadEnable { get; }

        #endregion
        
        #region Setting and application of operating level

        IntDeviceParameter OperatingLevel { get; }

        #endregion
    }
}
