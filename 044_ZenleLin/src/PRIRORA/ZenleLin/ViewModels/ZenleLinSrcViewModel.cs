using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.ZenleLin.ViewModels
{
    /// <summary>
    /// The name prefix keeps SRC control names apart from the other model, which shares the same
    /// base and children.
    /// </summary>
    [ScopeRegularity(AssignerRegularity.AssignRegularity | AssignerRegularity.AssignIndex | AssignerRegularity.AssignInstance | AssignerRegularity.NameInstance | AssignerRegularity.NameMessages)]
    [DeviceClassification("ZenleLin SRC", false)]
    [ScopeNamePrefix("NetIoZenleLinSRC.")]
    public sealed class ZenleLinSrcViewModel : ZenleLinBaseViewModel
    {
    }
}
