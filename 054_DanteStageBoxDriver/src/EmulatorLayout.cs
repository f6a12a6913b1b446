/*
 * Abstract gain-conditioning source whose subclasses supply only the auto-pad switch.
 */
namespace PRIRORA.DanteStageBox.Driver {
  using System;
  using PRIRORA.DanteStageBox.Driver;

  internal abstract class EmulatorLayout: IProvidesAnalogueGainConditioning {
    #region Implementation of IProvidesAnalogueGainConditioning
    public abstract PRIRORA.TempestDante.IODevice.Control.SwitchDeviceParameter AutoPadEnable { get; }

    /// <summary>
    /// Reading the operating level through the interface always throws NotSupportedException.
    /// </summary>
    PRIRORA.TempestDante.IODevice.Control.IntDeviceParameter IProvidesAnalogueGainConditioning.
      OperatingLevel =>
      throw new NotSupportedException();
    #endregion
  }
}
