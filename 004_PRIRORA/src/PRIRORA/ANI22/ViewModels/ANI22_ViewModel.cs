/*
 * Builds the ANI22 device view model. It extends the Dante device view model with a serial
 * connection address display and a connection status LED, both exposed through
 * IHasSerialConnection. The constructor creates the two child view models and registers them with
 * AddChildren, and the private setters keep outside code from replacing them later. Attributes
 * bind each property to its device parameter id. They also set the scope name prefix and a
 * one-based regular specifier, so Index 0 gives Regular 1. The licence property reports the serial
 * connection feature as the one this device's connection requires.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces.Device;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.LicenceManagerArgs.LicenceFeatures;

namespace PRIRORA.ANI22.ViewModels
{
    /// <summary>
    /// ViewModel for the ANI22 device.
    /// </summary>
    [ScopeNamePrefix        ( "NetIoANI22." )]
    [ScopeRegularity        ( AssignerRegularity.Index | AssignerRegularity.Instance )]
    [DeviceClassification   ( "ANI22", false )]
    public class ANI22_ViewModel :
        DanteDeviceViewModel,
        IHasSerialConnection
    {
        #region    Fields

        private ValueDisplayStringViewModel     connectionAddress;

        private LedAssignerControlViewModel    connectionStatus;

        #endregion

        #region Constructor

        /// <summary>Initializes a new instance of the <see cref="ANI22_ViewModel"/> class.</summary>
        public ANI22_ViewModel ()
        {
            // Assigning inside the argument list sets each property before AddChildren gets the
            // same instance, so the property and the child list hold one shared object.
            AddChildren
            (
                ConnectionAddress   = new ValueDisplayStringViewModel (),
                ConnectionStatus    = new LedAssignerControlViewModel ()
            );
        }

        #endregion

        #region Properties

        /// <summary>Gets the one-based regular specifier.</summary>
        [ScopeRegularSpecifierProperty]
        public int Regular => Index + 1;

        /// <summary>Gets the device serial address.</summary>
        [AssignableControl( nameof (IHasSerialConnection.ConnectionAddress), DeviceParameterId.ConnectionAddress, null )]
        public ValueDisplayStringViewModel ConnectionAddress
        {
            get { return connectionAddress; }
            // Private, so the instance registered as a child in the constructor cannot be swapped
            // from outside.
            private set { connectionAddress = value; }
        }

        /// <summary>Gets the device connection status.</summary>
        [AssignableControl( nameof (IHasSerialConnection.ConnectionStatus), DeviceParameterId.ConnectionStatus, null )]
        public LedAssignerControlViewModel ConnectionStatus
        {
            get { return connectionStatus; }
            private set { connectionStatus = value; }
        }

        #endregion

        #region Tempest Licence Management

        /// <inheritDoc />
        public LicensedFeature RequiredLicenceForConnection => LicensedFeature.SerialConnection;

        #endregion
    }
}
