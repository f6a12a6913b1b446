/*
 * Base for the receiver device view models. Each instance gets a connection-address display and a
 * connection-status LED, which the protected constructor creates and adds as children before any
 * subclass constructor adds its channels. It also names the licensed feature that the serial
 * connection requires. It turns the zero-based Index into a one-based regular number.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces.Device;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.NetworkTypes;
using LicensedFeature = PRIRORA.NetworkTypes.LicenceManagerArgs.LicenceFeatures.LicensedFeature;

namespace PRIRORA.RenveliaWirelessStagebox.ViewModels {
    public abstract class RenveliaWirelessStagebox_ViewModel : DanteDeviceViewModel, IHasSerialConnection
    {
        #region construction and inherited
        /// <summary>
        /// Constructor of RenveliaWirelessStagebox_ViewModel
        /// </summary>
        protected RenveliaWirelessStagebox_ViewModel ()
        {
            // Running in the base constructor, these children exist before a subclass constructor
            // adds its channel container.
            AddChildren(new ViewModel[]
            {
                ConnectionAddress = new ValueDisplayStringViewModel(),
                ConnectionStatus = new LedAssignerControlViewModel(),
            });
        }

        /// <summary>
        /// Index is zero-based, so the first device gets regular 1 and the third gets regular 3.
        /// </summary>
        [ScopeRegularSpecifierProperty]
        public int Regular => Index + 1;
        #endregion

        #region external members
        [AssignableControl("ConnectionAddress", "RenveliaWirelessStagebox.Device.ConnectionAddress")]
        public ValueDisplayStringViewModel ConnectionAddress
        {
            get => connectionAddress;
            private set => connectionAddress = value;
        }

        [AssignableControl("ConnectionStatus", "RenveliaWirelessStagebox.Device.ConnectionStatus")]
        public LedAssignerControlViewModel ConnectionStatus
        {
            get => connectionStatus;
            private set => connectionStatus = value;
        }

        /// <summary>
        /// Returns the same feature for every instance, whatever the subclass.
        /// </summary>
        public LicensedFeature RequiredLicenceForConnection => LicensedFeature.RenveliaWirelessControl;
        #endregion

        #region local members 
        private ValueDisplayStringViewModel connectionAddress;
        private LedAssignerControlViewModel connectionStatus;
        #endregion
    }
}
