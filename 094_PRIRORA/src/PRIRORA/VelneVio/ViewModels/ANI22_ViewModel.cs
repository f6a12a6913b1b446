/*
 * Maps the "ANI22" device classification to its view model. The handler's factory override creates
 * ANI22_ViewModel, which adds no members and inherits its connection controls, its Regular number
 * and its licence feature from VelneVio_ViewModel.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.VelneVio.ViewModels
{
    #region CLASSIFICATION HANDLER

    [DeviceClassification("ANI22", false)]
    public sealed class ANI22_ClassificationHandler : DanteDeviceClassificationsHandler
    {
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
        {
            return new ANI22_ViewModel();
        }
    }
    #endregion CLASSIFICATION HANDLER


    #region VIEW MODEL
    /// <summary>
    /// Assigner scopes are kept per remote IO device, and their names carry the "NetIoANI22."
    /// prefix.
    /// </summary>
    [DeviceClassification("ANI22", false)]
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    [ScopeNamePrefix("NetIoANI22.")]
    public class ANI22_ViewModel : VelneVio_ViewModel
    {
		#region "Construction and setup"
		#endregion "Construction and setup"
	}

	#endregion VIEW MODEL
}
