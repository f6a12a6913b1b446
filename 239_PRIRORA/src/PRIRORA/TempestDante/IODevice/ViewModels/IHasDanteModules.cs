/*
 * Exposes a get-only DanteModules property typed by the IDanteModulesVm interface.
 */
namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasDanteModules
    {
        IDanteModulesVm DanteModules { get; }
    }
}
