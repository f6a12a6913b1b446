/*
 * Defines the sixteen-input stage box model: a StageBoxVm with 16 inputs and no outputs, whose
 * attributes give its classification and scope-name prefix.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    [DeviceClassification("16 In Dante Stage Box", false)]
    [UIFramework.Assigner.Annotations.ScopeNamePrefix("NetIoStageBoxSixteenIn.")]
    public sealed class SixteenInStageBoxViewModel : StageBoxVm
    {
        /// <summary>
        /// StageBoxVm hands these counts only to its ChannelsVm.
        /// </summary>
        public SixteenInStageBoxViewModel() : base(16, 0)
        {
        }

        protected override string UserFriendlyClassification
        {
            get { return "SB i16"; }
        }
    }
}
