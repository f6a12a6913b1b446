/*
 * Exposes a Dante module's number and an LED that shows whether it is fitted.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  public interface IDanteModuleVm
  {
    int Number { get; }

    LedAssignerControlViewModel IsFitted { get; }
  }
}
