using PRIRORA.GenericDanteDevice.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.LiveDanteExpansion.ViewModels
{
    /// <summary>
    /// The Live Dante Expansion in the Dante I/O setup: a generic Dante device (its scope and channels
    /// as the generic device's; scope attributes are not inherited) that carries the expansion's own
    /// classification, so it matches the console's expansion entries by classification and name.
    /// </summary>
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    [ScopeNamePrefix("NetIoGeneric.")]
    [DeviceClassification(Constants.Title, false)]
    public class LiveDanteExpansionViewModel : GenericDanteDeviceViewModel
    {
    }
}
