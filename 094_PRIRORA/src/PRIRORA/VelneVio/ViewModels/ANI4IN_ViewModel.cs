/*
 * Maps the "ANI4IN" device classification to its view model. The handler's factory override
 * creates ANI4IN_ViewModel, which declares nothing itself and gets all its controls and properties
 * from VelneVio_ViewModel.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.VelneVio.ViewModels
{
    [DeviceClassification("ANI4IN", false)]
    public sealed class ANI4IN_ClassificationHandler : DanteDeviceClassificationsHandler
    {
        /// <summary>
        /// Each call builds a new ANI4IN_ViewModel, and its base constructor creates the connection
        /// address and status children.
        /// </summary>
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
        {
            return new ANI4IN_ViewModel();
        }
    }
    #region VIEW MODEL

    [DeviceClassification("ANI4IN", false)]
    [ScopeNamePrefix("NetIoANI4IN.")]
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    public class ANI4IN_ViewModel : VelneVio_ViewModel
    {
		#region "Construction and setup"
		#endregion "Construction and setup"
	}

	#endregion VIEW MODEL
}
