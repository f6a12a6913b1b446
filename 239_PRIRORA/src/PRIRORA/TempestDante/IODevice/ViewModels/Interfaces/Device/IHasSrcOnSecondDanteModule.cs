/*
 * Exposes one get-only LED switch, SrcOnSecondDanteModuleEnabled, to implementing device view
 * models.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels.Interfaces.Device
{
    public interface IHasSrcOnSecondDanteModule
    {
        LedSwitchAssignerControlViewModel SrcOnSecondDanteModuleEnabled { get; }
    }
}
