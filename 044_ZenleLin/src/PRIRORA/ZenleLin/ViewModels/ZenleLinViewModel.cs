/*
 * Adds only attributes to the shared base: classification ZenleLin, scope prefix NetIoZenleLin.,
 * one scope per remote IO device.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.ZenleLin.ViewModels
{
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    [ScopeNamePrefix("NetIoZenleLin.")]
    [DeviceClassification("ZenleLin", false)]
    public sealed class ZenleLinViewModel : ZenleLinBaseViewModel
    {
    }
}
