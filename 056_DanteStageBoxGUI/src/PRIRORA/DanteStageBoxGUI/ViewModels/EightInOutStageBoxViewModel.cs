/*
 * Defines the eight-in, eight-out stage box view model, which passes 8 and 8 to StageBoxVm and
 * shows "SB 8.8" as its friendly classification.
 */
namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    #region

    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.UIFramework.Assigner.Annotations;

    #endregion

    [DeviceClassification("8 I/O Dante Stage Box", false)]
    [ScopeNamePrefix("NetIoStageBoxEightInOut.")]
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    public sealed class EightInOutStageBoxViewModel : StageBoxVm
    {
        public EightInOutStageBoxViewModel()
            : base(8, 8)
        {
        }

        protected override string UserFriendlyClassification => "SB 8.8";
    }
}
