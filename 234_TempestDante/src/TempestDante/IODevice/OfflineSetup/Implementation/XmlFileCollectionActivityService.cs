/*
 * Removes routes when an offline device configuration is deleted. The constructor subscribes to
 * the configurator's ConfigurationDeleted event, so the handler is wired as soon as the shared
 * instance is created. The configurator itself is not kept in a field. Each deletion takes the
 * event's device, reaches its domain address through its net host, and unmakes every route within
 * that domain.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupInitComponent))]
    internal sealed class XmlFileCollectionActivityService : IOfflineSetupInitComponent
    {
        private readonly LocalClientRoutesUnmaker routesUnmaker;

        [ImportingConstructor]
        private XmlFileCollectionActivityService
        (
          IConfiguresOfflineDevices offlineDevicesConfigurator,
          LocalClientRoutesUnmaker routesUnmaker
        )
        {
            this.routesUnmaker = routesUnmaker;

            offlineDevicesConfigurator.ConfigurationDeleted += OnConfigurationDeleted;
        }

        private void OnConfigurationDeleted
        (
          Object sender,
          ConfigurationEventArgs eventArgs
        )
        {
            UnmakeRoutesOfDevice
            (
              eventArgs.Device
            );
        }

        private void UnmakeRoutesOfDevice
        (
          DanteDeviceDriver device
        )
        {
            // Both casts are direct, so a device that is not a DeviceDriverBase, or a net host
            // that is not a Domain, throws InvalidCastException. A null device throws
            // NullReferenceException when NetHost is read.
            routesUnmaker.UnmakeAllRoutesWithinDomain
            (
              ((Domain)((DeviceDriverBase)device).NetHost).Address
            );
        }
    }
}
