/*
 * Exposes a remote service that lets clients list, create, delete, assign, reassign, deassign and
 * resize offline Dante device configurations held in one shared configuration list. The list
 * reaches the static field through the composition-imported Describer and must be set before the
 * service constructor runs, because the constructor subscribes to the list's events. Each service
 * call resolves names to classifications or device drivers, delegates the change to the list, and
 * returns an OfflineDevice snapshot or a success flag. List events are turned into callback
 * announcements so connected clients learn about additions, deletions and updates, and Dispose
 * removes those subscriptions.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.RemotingFramework;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using OfflineDevice = PRIRORA.TempestDante.IODevice.OfflineSetup.OfflineDevice;
using Implementation = PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Service
{
  using Service;
  using NetworkUtils.Platform;

  /// <summary>
  /// Implements the offline dante device setup service.
  /// </summary>
  [ServiceBehavior(
    InstanceContextMode = InstanceContextMode.Single,
    ConcurrencyMode = ConcurrencyMode.Multiple,
    AddressFilterMode = AddressFilterMode.Any,
    MaxItemsInObjectGraph = int.MaxValue)]
  internal sealed class OfflineSetupService :
      ServiceWithCallback<IOfflineSetupServiceCallback>, IOfflineSetupService
  {
    private const string kContainerPosition = "TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService";
    public const int NextPortForEachDeviceBasePort = 1;
    private static readonly SeverityTraceSource stOperation = new SeverityTraceSource(kContainerPosition);
    private static readonly SeverityTraceSource stDebug = new SeverityTraceSource($"{kContainerPosition}(info)", System.Diagnostics.SourceLevels.Information);
    /// <summary>
    /// Static and shared by every service instance; it is assigned only in the Describer's
    /// importing constructor, and each member here dereferences it without a null check.
    /// </summary>
    private static Implementation.IConfiguresOfflineDevices kConfigurationList;

    #region IOfflineSetupService Methods

    int IOfflineSetupService.OfflineSetupServiceVersion()
    {
      return 1;
    }

    /// <summary>
    /// Returns only the Name of each supported classification, in provider order, so clients pick a
    /// classification by a string that is later passed back to ResolveNameToClassification.
    /// </summary>
    string[] IOfflineSetupService.GetSupportedDeviceClassifications() =>
        Singleton<Implementation.SupportedDeviceClassificationsProvider>.Instance.AllSupportedDeviceClassifications.Select(_ => _.Name).ToArray();

    OfflineDevice[] IOfflineSetupService.GetOfflineDevices()
    {
      // Builds a fresh OfflineDevice snapshot from every configuration at call time; an empty list
      // yields an empty array rather than null.
      var resultList = kConfigurationList.AllOfflineDeviceConfigurations.Select(_ => _.BuildOfflineDevice()).ToArray();
      return resultList;
    }

    /// <summary>
    /// Returns null instead of throwing on either failure: an unresolvable classification name, or
    /// the list declining to create a configuration. A warning is traced in each case.
    /// </summary>
    OfflineDevice IOfflineSetupService.CreateUnassignedOfflineDevice(string classificationName)
    {
      var classification = ResolveNameToClassification(classificationName);
      if (classification == null)
      {
        stOperation.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to resolve a valid Dante device classification from \"{0}\".", classificationName);
        return null;
      }
      stDebug.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Creating new offline Dante device configuration with classification {0}.", classification);
      var deviceConfiguration = kConfigurationList.CreateConfiguration(classification);
      if (deviceConfiguration == null)
      {
        stOperation.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to create a new unassigned offline device configuration ({0}).", classification);
        return null;
      }
      stOperation.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Prepared new unassigned offline device configuration {0}.", deviceConfiguration);
      return deviceConfiguration.BuildOfflineDevice();
    }

    OfflineDevice IOfflineSetupService.CreateAssignedOfflineDevice(
      string deviceName, string classificationName)
    {
      // Calls the string overload, so when the classification name does not resolve, the first
      // driver found for the device name is used whatever its classification.
      DanteDeviceDriver driverDevice = GetDeviceDriverForName(deviceName, classificationName);
      if (driverDevice == null)
      {
        stOperation.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to resolve \"{0}\" to a Dante device driver.", deviceName);
        return null;
      }
      stDebug.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Creating offline device configuration for Dante device {0}.", driverDevice);
      // The list itself decides whether the driver may be added; a null result here is the only
      // signal of refusal.
      var deviceConfiguration = kConfigurationList.AddDanteDevice(driverDevice);
      if (deviceConfiguration == null)
      {
        stOperation.TraceEvent(
            System.Diagnostics.TraceEventType.Warning,
            0,
            "Failed to create a new configuration for Dante device driver: \"{0}\".",
            deviceName);
        return null;
      }
      stOperation.TraceEvent(
          System.Diagnostics.TraceEventType.Information, 0, "Prepared new offline device configuration assigned to device driver: {0}.", deviceName);
      return deviceConfiguration.BuildOfflineDevice();
    }

    /// <summary>
    /// Success depends only on the list's result; a UID with no configuration returns false and
    /// logs a warning.
    /// </summary>
    bool IOfflineSetupService.DeleteOfflineDevice(ushort configurationUid)
    {
      stDebug.TraceEvent(
          System.Diagnostics.TraceEventType.Information, 0, "Deleting offline Dante device configuration with UID {0}.", configurationUid);
      if (!kConfigurationList.DeleteConfiguration(configurationUid))
      {
        stOperation.TraceEvent(
            System.Diagnostics.TraceEventType.Warning, 0, "Failed to delete any device configuration with UID {0}.", configurationUid);
        return false;
      }
      stOperation.TraceEvent(
          System.Diagnostics.TraceEventType.Information, 0, "Deleted device configuration with UID {0}.", configurationUid);
      return true;
    }

    /// <summary>
    /// Three checks must pass before the list is asked to reassign: the configuration exists, a
    /// driver with that name meets the configuration's contract, and that driver is not already
    /// assigned elsewhere.
    /// </summary>
    bool IOfflineSetupService.ReassignOfflineDevice(ushort configurationUid, string deviceName)
    {
      var offlineDeviceConfiguration = GetOfflineDeviceConfigurationOrDefault(configurationUid);
      if (offlineDeviceConfiguration == null)
        return false;
      // Passing the configuration selects the overload that filters drivers by the configuration's
      // contract instead of by classification.
      var newDeviceDriver = GetDeviceDriverForName(deviceName, offlineDeviceConfiguration);
      if (newDeviceDriver == null)
      {
        stOperation.TraceEvent(
          System.Diagnostics.TraceEventType.Warning, 0, "Failed to resolve \"{0}\" to a Dante device driver.", deviceName);
        return false;
      }
      // Any existing assignment of this driver refuses the call, including an assignment to the
      // same configuration being reassigned.
      var existingConfig = GetOfflineDeviceConfigurationAssignedToDevice(newDeviceDriver);
      if (existingConfig != null)
      {
        stOperation.TraceEvent(
          System.Diagnostics.TraceEventType.Warning,
          0,
          "Failed due to an existing assignment of specified device to offline device configuration at {0}.",
          existingConfig.Uid);
        return false;
      }
      stDebug.TraceEvent(
        System.Diagnostics.TraceEventType.Information,
        0,
        "Reassigning [{0}] with {1}.",
        offlineDeviceConfiguration,
        newDeviceDriver);
      if (!kConfigurationList.ReassignConfiguration(configurationUid, newDeviceDriver))
      {
        stOperation.TraceEvent(
          System.Diagnostics.TraceEventType.Warning, 0, "Failed to reassign offline device configuration {0}.", offlineDeviceConfiguration.Uid);
        return false;
      }
      stOperation.TraceEvent(
        System.Diagnostics.TraceEventType.Information, 0, "Reassigned offline device configuration {0}.", offlineDeviceConfiguration.Uid);
      return true;
    }

    /// <summary>
    /// Unlike reassignment, there is no existence check here; the list's DeassignConfiguration
    /// result alone decides success.
    /// </summary>
    bool IOfflineSetupService.DeassignOfflineDevice(ushort configurationUid)
    {
      stDebug.TraceEvent(
        System.Diagnostics.TraceEventType.Information, 0, "Deassigning offline Dante device configuration with UID {0}.", configurationUid);
      if (!kConfigurationList.DeassignConfiguration(configurationUid))
      {
        stOperation.TraceEvent(
            System.Diagnostics.TraceEventType.Warning, 0, "Failed to deassign at UID {0}.", configurationUid);
        return false;
      }
      stOperation.TraceEvent(
          System.Diagnostics.TraceEventType.Information, 0, "Unmade assignment at {0}.", configurationUid);
      return true;
    }

    /// <summary>
    /// Only configurations that are not networked and have a linked device can be resized; both
    /// checks happen before any capabilities are built.
    /// </summary>
    bool IOfflineSetupService.ConfigureGenericDeviceConfiguration(ushort configurationUid, uint inputCount, uint outputCount)
    {
      var offlineDeviceConfiguration = GetOfflineDeviceConfigurationOrDefault(configurationUid);
      if (offlineDeviceConfiguration == null)
        return false;
      if (offlineDeviceConfiguration.IsNetworked)
      {
        stOperation.TraceEvent(
          System.Diagnostics.TraceEventType.Warning,
          0,
          "Cannot reconfigure generic device at {0} because it is flagged as networked.",
          offlineDeviceConfiguration);
        return false;
      }
      if (offlineDeviceConfiguration.LinkedDevice == null)
      {
        stOperation.TraceEvent(
          System.Diagnostics.TraceEventType.Error, 0, "No device to reconfigure at {0}.", offlineDeviceConfiguration);
        return false;
      }
      // The counts arrive as uint and are cast to int; in C#'s default unchecked context a count
      // above int.MaxValue wraps, so 4294967295 becomes -1.
      Capabilities newCapabilities = new Capabilities(false, (int)inputCount, (int)outputCount);
      stDebug.TraceEvent(
        System.Diagnostics.TraceEventType.Information,
        0,
        "Reconfiguring [{0}] with {1}.",
        offlineDeviceConfiguration,
        newCapabilities);
      // Success is reported only when the list applies the new channel counts.
      if (!kConfigurationList.Reconfigure(
        configurationUid,
        newCapabilities))
      {
        stOperation.TraceEvent(
          System.Diagnostics.TraceEventType.Warning, 0, "Failed to reconfigure device at configuration {0}.", configurationUid);
        return false;
      }
      stOperation.TraceEvent(
        System.Diagnostics.TraceEventType.Information,
        0,
        "Reconfigured device at configuration {0} with {1} input(s) and {2} output(s).",
        configurationUid,
        inputCount,
        outputCount);
      return true;
    }

    #endregion IOfflineSetupService Methods

    #region Overrides

    /// <summary>
    /// Unsubscribes the same five handlers the constructor attached, so the shared list no longer
    /// holds a reference to this instance.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
        {
          kConfigurationList.ConfigurationAdded -= OnConfigurationAdded;
          kConfigurationList.ConfigurationDeleted -= OnConfigurationDeleted;
          kConfigurationList.ConfigurationCollectionChanged -= OnConfigurationCollectionChanged;
          kConfigurationList.ConfigurationUpdated -= OnConfigurationUpdated;
          kConfigurationList.ConfigurationPropertiesChanged -= OnConfigurationPropertiesChanged;
        }
      }
      finally
      {
        // Runs in finally so the base class is disposed even if unsubscribing throws.
        base.Dispose(disposing);
      }
    }

    #endregion Overrides

    #region Private Methods

    static DanteDeviceClassification ResolveNameToClassification(string classificationName)
    {
      // The second argument true is passed through to the resolver unchanged; null means no
      // classification matched.
      return Implementation.DeviceClassificationsResolver.ResolveNameToClassification(classificationName, true);
    }

    /// <summary>
    /// Takes the first driver returned for the name; with a configuration given, takes the first
    /// driver that the configuration's contract accepts, or null if none does.
    /// </summary>
    static DanteDeviceDriver GetDeviceDriverForName(string deviceName, Implementation.ISpecifiesOfflineDevice deviceConfiguration = null)
    {
      var allDeviceDrivers = DeviceDriverLookup.Instance.GetDeviceDrivers(deviceName, true);
      if (deviceConfiguration == null)
        return allDeviceDrivers.FirstOrDefault();
      return allDeviceDrivers.FirstOrDefault(driverDevice =>
      {
        return IsDeviceDriverAssignableToConfiguration(deviceConfiguration, driverDevice);
      });
    }

    /// <summary>
    /// Falls back to the first driver of any classification when the name does not resolve;
    /// otherwise requires an exact classification match.
    /// </summary>
    static DanteDeviceDriver GetDeviceDriverForName(string deviceName, string classificationName)
    {
      var allDeviceDrivers = DeviceDriverLookup.Instance.GetDeviceDrivers(deviceName, true);
      var classification = ResolveNameToClassification(classificationName);
      if (classification == null)
        return allDeviceDrivers.FirstOrDefault();
      return allDeviceDrivers.FirstOrDefault(driverDevice => driverDevice.Classification.Equals(classification));
    }

    /// <summary>
    /// Looks up by driver rather than UID; null means the driver is not assigned to any
    /// configuration.
    /// </summary>
    static Implementation.ISpecifiesOfflineDevice GetOfflineDeviceConfigurationAssignedToDevice(DanteDeviceDriver deviceDriver)
    {
      return kConfigurationList.GetOfflineDeviceConfiguration(deviceDriver);
    }

    /// <summary>
    /// CallerMemberName fills in the calling member's name, so the warning shows which operation
    /// missed the UID, for example BuildOfflineDevice when an event refers to a configuration that
    /// cannot be found.
    /// </summary>
    static Implementation.ISpecifiesOfflineDevice GetOfflineDeviceConfigurationOrDefault(ushort configurationUid, [CallerMemberName] string callerName = "")
    {
      var deviceConfiguration = kConfigurationList.GetOfflineDeviceConfiguration(configurationUid);
      if (deviceConfiguration == null)
      {
        stOperation.TraceEvent(
          System.Diagnostics.TraceEventType.Warning,
          0,
          "{0}: configuration {1} not found.",
          callerName,
          configurationUid);
      }
      return deviceConfiguration;
    }

    static bool IsDeviceDriverAssignableToConfiguration(Implementation.ISpecifiesOfflineDevice deviceConfiguration, DanteDeviceDriver deviceDriver)
    {
      // Validity is judged by the contract held on the configuration's DeviceLink, not by
      // comparing classifications.
      return deviceConfiguration.DeviceLink.Contract.DeviceIsContractuallyValid(deviceDriver);
    }

    /// <summary>
    /// Turns an event's configuration UID into a fresh snapshot; a null argument or an unknown UID
    /// returns null, which the event handlers use to skip announcing.
    /// </summary>
    static OfflineDevice BuildOfflineDevice(Implementation.ConfigurationEventArgs e)
    {
      if (e == null)
        return null;
      // The event's ConfigUId is cast to ushort to match the UID type used by the list lookups.
      var offlineDeviceConfiguration = GetOfflineDeviceConfigurationOrDefault((ushort)e.ConfigUId);
      if (offlineDeviceConfiguration == null)
        return null;
      return offlineDeviceConfiguration.BuildOfflineDevice();
    }

    /// <summary>
    /// Announces the new configuration only when its snapshot could be built.
    /// </summary>
    void OnConfigurationAdded(object sender, Implementation.ConfigurationEventArgs e)
    {
      var configUpdate = BuildOfflineDevice(e);
      if (configUpdate != null)
        MakeAnnouncement(_ => _.HandleNewConfigurationPrepared(configUpdate));
    }

    /// <summary>
    /// Sends the UID without looking the configuration up, so the deletion is announced even though
    /// no snapshot can be built.
    /// </summary>
    void OnConfigurationDeleted(object sender, Implementation.ConfigurationEventArgs e)
    {
      MakeAnnouncement(_ => _.HandleConfigurationDeleted((ushort)e.ConfigUId));
    }

    void OnConfigurationCollectionChanged(object sender, EventArgs e)
    {
      MakeAnnouncement(_ => _.HandleCollectionUpdated());
    }

    void OnConfigurationUpdated(object sender, Implementation.ConfigurationEventArgs e)
    {
      var configUpdate = BuildOfflineDevice(e);
      if (configUpdate != null)
        MakeAnnouncement(_ => _.HandleConfigurationUpdated(configUpdate));
    }

    /// <summary>
    /// Property changes are reported to clients through the same HandleConfigurationUpdated
    /// callback as full updates.
    /// </summary>
    void OnConfigurationPropertiesChanged(object sender, Implementation.ConfigurationEventArgs e)
    {
      var configUpdate = BuildOfflineDevice(e);
      if (configUpdate != null)
        MakeAnnouncement(_ => _.HandleConfigurationUpdated(configUpdate));
    }

    #endregion Private Methods

    #region Constructors

    /// <summary>
    /// Exported for composition as the service's descriptor; the container constructs it with the
    /// configuration list.
    /// </summary>
    [Export(typeof(IDescribesService))]
    private class Describer : ServiceDescriptor<OfflineSetupService, IOfflineSetupService>
    {
      [ImportingConstructor]
      private Describer(Implementation.IConfiguresOfflineDevices configurationList)
      {
        // Writes the static field, so every service instance created later uses this list.
        kConfigurationList = configurationList;
      }
    }


    /// <summary>
    /// Requires kConfigurationList to be set already; the subscriptions made here are removed in
    /// Dispose.
    /// </summary>
    public OfflineSetupService()
      : base(kContainerPosition, stOperation)
    {
      kConfigurationList.ConfigurationAdded += OnConfigurationAdded;
      kConfigurationList.ConfigurationDeleted += OnConfigurationDeleted;
      kConfigurationList.ConfigurationCollectionChanged += OnConfigurationCollectionChanged;
      kConfigurationList.ConfigurationUpdated += OnConfigurationUpdated;
      kConfigurationList.ConfigurationPropertiesChanged += OnConfigurationPropertiesChanged;
    }

    #endregion Constructors
  }
}
