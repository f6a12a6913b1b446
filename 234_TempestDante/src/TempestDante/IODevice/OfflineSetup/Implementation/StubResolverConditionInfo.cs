/*
 * Removes routes when an offline device configuration is deleted. The constructor subscribes to
 * the configurator's ConfigurationDeleted event. Each event then unmakes all routes within the
 * domain whose address comes from the deleted device's NetHost.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export(typeof(IOfflineSetupInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StubResolverConditionInfo : IOfflineSetupInitComponent
    {
        private readonly LocalClientRoutesUnmaker linePosition;

        [ImportingConstructor]
        private StubResolverConditionInfo(IConfiguresOfflineDevices activeManager, LocalClientRoutesUnmaker wrapperSet)
        {
            linePosition = wrapperSet;
            // Only deletions raised after this part is constructed are handled.
            activeManager.ConfigurationDeleted += AddDeployment;
        }

        private void AddDeployment(object activeManager, ConfigurationEventArgs wrapperSet)
        {
            DisconnectEmulator(wrapperSet.Device);
        }

        private void DisconnectEmulator(DanteDeviceDriver activeManager)
        {
            // NetHost must be a Domain; otherwise the cast throws InvalidCastException inside the
            // event handler.
            linePosition.UnmakeAllRoutesWithinDomain(((Domain)activeManager.NetHost).Address);
        }
    }
}
