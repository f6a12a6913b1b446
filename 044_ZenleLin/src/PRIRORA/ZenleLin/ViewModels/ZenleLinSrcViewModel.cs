/*
 * Adds only classification and scope attributes to the shared ZenleLin base, naming its scope
 * NetIoZenleLinSRC. per remote IO device.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.ZenleLin.ViewModels
{
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    [DeviceClassification("ZenleLin SRC", false)]
    [ScopeNamePrefix("NetIoZenleLinSRC.")]
    public sealed class ZenleLinSrcViewModel : ZenleLinBaseViewModel
    {
    }
}
