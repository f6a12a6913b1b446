/*
 * Public contract exposing an integer operating-level parameter and a switch that enables
 * auto-pad.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.TempestDante.IODevice.Control;

    public interface IProvidesAnalogueGainConditioning
    {
        IntDeviceParameter OperatingLevel { get; }

        SwitchDeviceParameter AutoPadEnable { get; }
    }
}
