/*
 * On TALBEREN only, builds a Live Dante Expansion driver from fixed device settings and assigns
 * its network host address to the "DDR" domain group. The constructor runs once, because the part
 * is exported as shared through MEF. It stores the driver builder and queues CreateDriver on the
 * driver operation queue, so the build itself goes through that queue. CreateDriver keeps the
 * built driver in a field, which makes any later run of it do nothing.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
  /// <summary>
  ///   When running in TALBEREN, creates the Live Dante Expansion driver and assigns it to the domain gateway group.
  /// </summary>
  [Export(typeof(IServerBootstrapComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class VectorProviderDriveConverter : ServerBootstrapComponent
  {
    /// <summary>
    /// Stays null outside TALBEREN; in that case CreateDriver is never queued, so this field is
    /// never read.
    /// </summary>
    private readonly OfflineDeviceDriversBuilder DriversBuilder;

    // The Live Dante Expansion driver, once it has been created.
    private DanteDeviceDriver ExpansionDriver;

    [ImportingConstructor]
    private VectorProviderDriveConverter(
      OfflineDeviceDriversBuilder slaveDeviceDriverCreator,
      BlacklightPortDriversManager portDriversManager
    )
    {
      // Outside TALBEREN nothing is stored or queued, and the component stays inert.
      if (!TalberenUtils.EnvironmentIsTalberen)
      {
        return;
      }

      DriversBuilder = slaveDeviceDriverCreator;

      ExpansionDriver = null;
      QueueDriverCreation();
    }

    private static DeviceSettings CreateDeviceSettings(
      LiveDanteExpansionDeviceClassification deviceClassification
    )
    {
      // CreateDriver always passes the singleton classification instance here.
      PriroraAssert.Assert(deviceClassification != null, "deviceClassification != null");

      // WasAutodetected is false because these settings are fixed in code rather than found on the
      // network.
      var deviceSettings = new DeviceSettings
      {
        Classification = deviceClassification,
        Name = "TALBEREN LDE",
        WasAutodetected = false
      };

      return deviceSettings;
    }

    /// <summary>
    /// Resolved through the importer on every access instead of being cached.
    /// </summary>
    private DomainsManager Domains
      => CoreComponentsImporter.DomainsManager;

    private void QueueDriverCreation()
    {
      // The driver is created on the driver operation queue.
      DriverOperationQueue.Instance.EnqueueAction(
        CreateDriver
      );
    }

    private void CreateDriver()
    {
      // Guard so that a repeated run of this action does not build a second driver.
      if (ExpansionDriver == null)
      {
        var driver = DriversBuilder.BuildDeviceDriverFromSettings(
          CreateDeviceSettings(LiveDanteExpansionDeviceClassification.Instance)
        );
        if (driver == null)
        {
          // A failed build throws from inside the queued action, not from the constructor.
          throw new ApplicationException("Failed to create Live Dante Expansion driver on TALBEREN");
        }
        // The driver is stored before the group assignment, so if AssignToGroup throws, the driver
        // is still kept and is not built again.
        ExpansionDriver = driver;

        Domains.AssignToGroup(
          driver.NetHost.Address,
          new GroupingID("DDR")
        );
      }
    }
  }
}
