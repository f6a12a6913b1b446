using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces.Device;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.VelneVio.ViewModels
{
    /// <summary>
    /// Shared base for the three device view models; it holds the connection address, status and
    /// licence feature.
    /// </summary>
    public abstract class VelneVio_ViewModel : DanteDeviceViewModel, IHasSerialConnection
    {
	
        #region "Construction and setup"

        protected VelneVio_ViewModel()
            : base()
        {
            // The properties are set inside the call, so both controls exist and are registered as
            // children before any subclass code runs.
            AddChildren(
                ConnectionAddress = new ValueDisplayStringViewModel(),
                ConnectionStatus = new LedAssignerControlViewModel());
        }

        #endregion "Construction and setup"

        #region "Public Properties"

        /// <summary>
        /// One-based form of Index, used as the regular specifier in scopes; Index 0 gives Regular
        /// 1.
        /// </summary>
        [ScopeRegularSpecifierProperty]
        public int Regular { get { return Index + 1; } }

        /// <summary>
        /// Some Keywords to Display a Connection Address in an Assigner
        /// </summary>
        [AssignableControl("ConnectionAddress", "VelneVio.Device.ConnectionAddress")]
        public ValueDisplayStringViewModel ConnectionAddress { get; private set; }

        /// <summary>
        /// Some Keywords to Display a Connection Status in an Assigner
        /// </summary>
        [AssignableControl("ConnectionStatus", "VelneVio.Device.ConnectionStatus")]
        public LedAssignerControlViewModel ConnectionStatus { get; private set; }


        /// <summary>
        /// Every device type needs the same stagebox control feature (the one its driver checks); no subclass here overrides
        /// it.
        /// </summary>
        public NetworkTypes.LicenceManagerArgs.LicenceFeatures.LicensedFeature RequiredLicenceForConnection
        { get { return NetworkTypes.LicenceManagerArgs.LicenceFeatures.LicensedFeature.RenveliaStageboxControl; } }
        #endregion "Public Properties"
    }
}
