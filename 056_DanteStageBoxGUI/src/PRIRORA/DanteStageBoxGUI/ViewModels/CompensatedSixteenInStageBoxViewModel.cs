/*
 * Defines the 16-input compensated stage box, passing a channel count of 16 to the base class and
 * supplying a short display classification. The nested handler carries the same classification
 * string as the class and builds a new instance of this view model on request.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice),
     ScopeNamePrefix("NetIoStageBoxCompSixteenIn.")]
    [DeviceClassification("16 In Dante Stage Box (Compensated)")]
    public sealed class CompensatedSixteenInStageBoxViewModel : CompensatedStageBoxVm {
        public CompensatedSixteenInStageBoxViewModel() : base(16) {}

        protected override string UserFriendlyClassification => "SB i16 (Comp)";

        /// <summary>
        /// Holds utilities for mapping incoming Dante device classifications to CompensatedSixteenInStageBoxViewModels
        /// </summary>
        [DeviceClassification("16 In Dante Stage Box (Compensated)")]
        public class ClassificationHandler : DanteDeviceClassificationsHandler {
            /// <summary>
            /// Each call returns a fresh instance; nothing is cached or shared between calls.
            /// </summary>
            protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
            {
                return new CompensatedSixteenInStageBoxViewModel();
            }
        }
    }
}
