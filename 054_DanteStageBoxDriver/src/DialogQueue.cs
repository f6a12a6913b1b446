/*
 * Pushes one gain-conditioning source into a set of channels: each channel gets the auto-pad
 * switch, then each of its handlers gets auto-pad and operating level.
 */
namespace PRIRORA.DanteStageBox.Driver {
  using System.Collections.Generic;
  using PRIRORA.DanteStageBox.Driver;

  using GainAdjustmentHandler=PRIRORA.TempestDante.IODevice.Control.GainAdjustmentHandler;

  internal static class DialogQueue {
    public static void BuildMemory(this IEnumerable<EditorHelper> channels, IProvidesAnalogueGainConditioning gainConditioning) {
      foreach(EditorHelper channel in channels) {
        channel.GenerateViewAndClonePane(gainConditioning.AutoPadEnable);
        foreach(GainAdjustmentHandler handler in channel.InsertFormAndClonePane) {
          // OperatingLevel is read once per handler, so an EmulatorLayout-based source throws
          // NotSupportedException here.
          handler.ConfigureDeviceGainRangeModifiers(gainConditioning.AutoPadEnable, gainConditioning.OperatingLevel);
        }
      }
    }
  }
}
