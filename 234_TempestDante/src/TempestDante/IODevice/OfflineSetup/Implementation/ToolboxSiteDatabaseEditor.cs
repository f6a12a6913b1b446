/*
 * Unmakes the routes of an offline device once its configuration is deleted. The constructor
 * subscribes to the configurator's ConfigurationDeleted event, so the handler is live as soon as
 * MEF creates the shared instance and needs no further init call. On each deletion the device's
 * net host is cast to a Domain, and every route within that domain's address is unmade. Any
 * message the unmaker reports is shown as a medium-duration status-bar warning.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
  /// <summary>
  /// Removes the routes of offline devices whose configuration was deleted.
  /// </summary>
  [Export(typeof(IOfflineSetupInitComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class
    DeletedOfflineDeviceRoutesRemover
    : IOfflineSetupInitComponent
  {
    [ImportingConstructor]
    private DeletedOfflineDeviceRoutesRemover(
      IConfiguresOfflineDevices offlineDevicesConfigurator,
      LocalClientRoutesUnmaker routesUnmaker)
    {
      this.routesUnmaker = routesUnmaker;

      offlineDevicesConfigurator.ConfigurationDeleted +=
        this.OnConfigurationDeleted;
    }

    private readonly LocalClientRoutesUnmaker routesUnmaker;

    #region Callbacks

    private void OnConfigurationDeleted(
      object sender,
      ConfigurationEventArgs e)
    {
      this.UnmakeRoutesOfDevice(
          e.Device);
    }

    #endregion

    private void UnmakeRoutesOfDevice(
      DanteDeviceDriver device)
    {
      // The device must be non-null, and its NetHost must be a Domain for the cast below to
      // succeed.
      PriroraAssert.Assert(device != null, "device != null");

      // remove old routes that might interfere 
      this.routesUnmaker.UnmakeAllRoutesWithinDomain(
        ((Domain)device.NetHost).Address,
        (s =>
          {
            // Each message string from the unmaker becomes its own warning.
            StatusBar.SendMessage(
              new WarningMsgEventArgs(
                s,
                MsgAssignerArgs.StatusMessageDuration.Medium,
                default(Guid)));
          }));
    }
  }
}
