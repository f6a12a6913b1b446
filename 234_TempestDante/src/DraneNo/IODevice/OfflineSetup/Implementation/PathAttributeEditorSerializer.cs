/*
 * Keeps devices' domain grouping in step with offline configurations. A device that is added, or
 * that becomes the target of an update, goes into the offline-configuration group. A device that
 * is replaced or deleted goes into the rebuild group.
 */
using System.ComponentModel.Composition;

using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.DraneNo.IODevice;
using PRIRORA.DraneNo.IODevice.OfflineSetup.Implementation;

namespace DraneNo.IODevice.OfflineSetup.Implementation
{
  [Export(typeof(IOfflineSetupInitComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class PathAttributeEditorSerializer : IOfflineSetupInitComponent
  {
    private const DeviceOrigin ConfiguredOrigin = DeviceOrigin.OfflineConfiguration;
    private const DeviceOrigin RebuildOrigin = DeviceOrigin.OfflineConfigurationRebuild;
    private readonly DomainsManager domainsManager;

    [ImportingConstructor]
    private PathAttributeEditorSerializer(IConfiguresOfflineDevices offlineDevices)
    {
      // The domains manager comes from CoreComponentsImporter rather than from the constructor's
      // imports.
      domainsManager = CoreComponentsImporter.DomainsManager;

      offlineDevices.ConfigurationAdded += OnConfigurationAdded;
      offlineDevices.ConfigurationUpdated += OnConfigurationUpdated;
      offlineDevices.ConfigurationDeleted += OnConfigurationDeleted;
    }
    private void AssignToOriginGroup(DanteDeviceDriver device, DeviceOrigin origin)
    {
      // Events that carry no device, such as an update without a previous device, do nothing.
      if (device == null)
      {
        return;
      }
      domainsManager.AssignToGroup(device.NetHost.Address, GroupingIdsProvider.Instance.GetGroupingId(origin));
    }
    private void OnConfigurationAdded(object sender, ConfigurationEventArgs e)
    {
      AssignToOriginGroup(e.Device, DeviceOrigin.OfflineConfiguration);
    }
    private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
    {
      // The old device is regrouped first, so if old and new are the same driver it ends up in the
      // offline-configuration group.
      AssignToOriginGroup(e.OldDevice, DeviceOrigin.OfflineConfigurationRebuild);

      AssignToOriginGroup(e.Device, DeviceOrigin.OfflineConfiguration);
    }
    private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
    {
      AssignToOriginGroup(e.Device, DeviceOrigin.OfflineConfigurationRebuild);
    }
  }
}
