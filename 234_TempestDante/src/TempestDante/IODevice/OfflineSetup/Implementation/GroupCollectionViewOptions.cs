#region Using Directives

using System.ComponentModel.Composition;

using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

#endregion Using Directives

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// This class handles internal things that need to happen in the world of Routing as a result of
    /// OfflineDevices and Configurations.  Ideally, these things would be handled in the world of
    /// RoutingEngine, as they concern RoutingEngine interaction.  However, OfflineDevices (and
    /// OfflineConfigurations) are in a library of their own and are not coupled to RoutingEngine.
    /// Any actions that depend upon OfflineDevices should take place within the domain of
    /// OfflineDevices, without requiring RoutingEngine to understand OfflineDevices (other than by
    /// its plural concerns, of course).  Having existed for some time without the need for this
    /// behavior, it arises now as a matter of convenience!
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
#pragma warning disable CA1501 // Avoid excessive inheritance
    [Export(typeof(IOfflineSetupInitComponent))]
#pragma warning restore CA1501 // Avoid excessive inheritance
    internal sealed class GroupCollectionViewOptions : IOfflineSetupInitComponent
    {
        #region Data

        /// <summary>
        /// This component provides an entry point into interaction with RoutingEngine.
        /// </summary>
        private readonly LocalClientRoutesUnmaker m_localNetworkMap;

        #endregion Data

        #region Construction

        /// <summary>
        /// Initialize a new instance of <see cref="GroupCollectionViewOptions"/>.
        /// </summary>
        [ImportingConstructor]
        private GroupCollectionViewOptions(
            IConfiguresOfflineDevices configurations,
            LocalClientRoutesUnmaker dynamicRoutingHost
            )
        {
            // The routes unmaker is kept so that deletions can later clear routes by host address.
            m_localNetworkMap = dynamicRoutingHost;
            // When configurations are deleted, the routes associated with the domain of
            // any device which has the UID of a configuration which was just removed
            // will be nuked.
            configurations.ConfigurationDeleted += HandleConfigurationDeleted;
        }

        private void HandleConfigurationDeleted(object sender, ConfigurationEventArgs e)
        {
            // Deletion disables every route within the deleted device's domain. It does not remove
            // only the routes that were configured for it.
            RemoveRoutesForDevice(e.Device);
        }

        private void RemoveRoutesForDevice(DanteDeviceDriver device)
        {
            // A deleted configuration is expected to carry a device, because NetHost is
            // dereferenced right after this check.
            PriroraAssert.Assert(device != null, "device != null");
            // Failures while unmaking routes are not thrown. Each message is shown as a status bar
            // warning, and the remaining routes still go ahead.
            m_localNetworkMap.UnmakeAllRoutesWithinDomain(
                device.NetHost.Address,
                message => StatusBar.SendMessage(new
                    WarningMsgEventArgs(message))
                );
        }

        #endregion Construction
    }
}
