using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  public interface IDanteModuleWithSrcVm : IDanteModuleVm
  {
    /// <summary>
    /// Return SRC Enabled led 
    /// </summary>
    LedSwitchAssignerControlViewModel SrcEnabled { get; }
  }
}
