/*
 * Exposes IpAddresses as a single get-only StringListAssignerControlViewModel.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasIpAddresses
    {
        StringListAssignerControlViewModel IpAddresses { get; }
    }
}
