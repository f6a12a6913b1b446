/*
 * Exposes offline Dante device configuration over a WCF service with client callbacks, passing
 * each request on to a shared static configurator. The configurator is set through the
 * MEF-exported descriptor's importing constructor, and the service constructor then subscribes to
 * its five configuration events. Requests resolve classification names and driver names, validate
 * the target configuration and return OfflineDevice snapshots, or false or null when a step fails.
 * Configurator events become callback announcements, built from the current configuration looked
 * up by UID. Dispose removes the subscriptions again.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Service;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Service
{
	/// <summary>
	/// InstanceContextMode.Single makes one instance serve every client, and
	/// ConcurrencyMode.Multiple lets its calls run at the same time, so calls and event handlers
	/// can reach the configurator concurrently; MaxItemsInObjectGraph is raised to Int32.MaxValue
	/// so large OfflineDevice arrays are not rejected during serialization.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
		AddressFilterMode = AddressFilterMode.Any, MaxItemsInObjectGraph = Int32.MaxValue)]
	internal sealed class OfflineSetupService : ServiceWithCallback<IOfflineSetupServiceCallback>, IOfflineSetupService
	{
		/// <summary>
		/// MEF creates this descriptor and supplies the configurator; the import has to happen
		/// before any OfflineSetupService is constructed, because the service constructor
		/// dereferences the static field.
		/// </summary>
		[Export(typeof(IDescribesService))]
		private class OfflineSetupServiceDescriptor : ServiceDescriptor<OfflineSetupService, IOfflineSetupService>
		{
			[ImportingConstructor]
			private OfflineSetupServiceDescriptor(IConfiguresOfflineDevices configurator)
			{
				// The descriptor stores the configurator in a static field of the outer class, so
				// every service instance shares this one configurator.
				OfflineSetupService.offlineDeviceConfigurator = configurator;
			}
		}

		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService");

		/// <summary>
		/// Routine progress messages go to this separate source, created at
		/// SourceLevels.Information; warnings, errors and outcome messages go to traceSource.
		/// </summary>
		private static readonly SeverityTraceSource infoTraceSource =
			new SeverityTraceSource("TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService(info)",
				SourceLevels.Information);

		private static IConfiguresOfflineDevices offlineDeviceConfigurator;

		public const int containerEnabled = 1;

		private const string ServiceName = "TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService";

		public OfflineSetupService()
			: base("TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService", traceSource)
		{
			// If the descriptor has not run yet, offlineDeviceConfigurator is still null and these
			// subscriptions throw NullReferenceException.
			offlineDeviceConfigurator.ConfigurationAdded += OnConfigurationAdded;
			offlineDeviceConfigurator.ConfigurationDeleted += OnConfigurationDeleted;
			offlineDeviceConfigurator.ConfigurationCollectionChanged += OnConfigurationCollectionChanged;
			offlineDeviceConfigurator.ConfigurationUpdated += OnConfigurationUpdated;
			offlineDeviceConfigurator.ConfigurationPropertiesChanged += OnConfigurationPropertiesChanged;
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// The configurator is static and outlives the service, so without these removals
				// it would keep this instance reachable and keep calling its handlers.
				if (disposing)
				{
					offlineDeviceConfigurator.ConfigurationAdded -= OnConfigurationAdded;
					offlineDeviceConfigurator.ConfigurationDeleted -= OnConfigurationDeleted;
					offlineDeviceConfigurator.ConfigurationCollectionChanged -= OnConfigurationCollectionChanged;
					offlineDeviceConfigurator.ConfigurationUpdated -= OnConfigurationUpdated;
					offlineDeviceConfigurator.ConfigurationPropertiesChanged -= OnConfigurationPropertiesChanged;
				}
			}
			finally
			{
				// In finally so the base class is disposed even if removing a handler throws.
				base.Dispose(disposing);
			}
		}

		private static DanteDeviceClassification ResolveClassification(string classificationName)
		{
			return DeviceClassificationsResolver.ResolveNameToClassification(classificationName, useAlias: true);
		}

		/// <summary>
		/// Returns the first driver registered under the name; when a configuration is given, only
		/// drivers its device link's contract accepts count. Returns null when no driver matches.
		/// </summary>
		private static DanteDeviceDriver FindDeviceDriver(string deviceDriverName, ISpecifiesOfflineDevice configuration = null)
		{
			DanteDeviceDriver[] array = DeviceDriverLookup.Instance.GetDeviceDrivers(deviceDriverName, true);
			if (configuration == null)
			{
				return array.FirstOrDefault();
			}
			return array.FirstOrDefault((DanteDeviceDriver driver) => IsDriverValidFor(configuration, driver));
		}

		/// <summary>
		/// Picks the first driver with the name whose classification equals the resolved one; if
		/// the name resolves to no classification, the first driver with that name is returned
		/// regardless of classification.
		/// </summary>
		private static DanteDeviceDriver FindDeviceDriverByClassification(string deviceDriverName, string classificationName)
		{
			DanteDeviceDriver[] array = DeviceDriverLookup.Instance.GetDeviceDrivers(deviceDriverName, true);
			DanteDeviceClassification deviceClassification = ResolveClassification(classificationName);
			if (deviceClassification == null)
			{
				return array.FirstOrDefault();
			}
			return array.FirstOrDefault((DanteDeviceDriver driver) => driver.Classification.Equals(deviceClassification));
		}

		private static ISpecifiesOfflineDevice GetConfigurationForDriver(DanteDeviceDriver driver)
		{
			return offlineDeviceConfigurator.GetOfflineDeviceConfiguration(driver);
		}

		/// <summary>
		/// CallerMemberName fills callerName with the calling member's name, so the warning shows
		/// which request looked up the missing UID, or BuildOfflineDevice when an event handler
		/// made the lookup.
		/// </summary>
		private static ISpecifiesOfflineDevice GetConfiguration(ushort uid, [CallerMemberName] string callerName = "")
		{
			ISpecifiesOfflineDevice result = offlineDeviceConfigurator.GetOfflineDeviceConfiguration(uid);
			if (result == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "{0}: configuration {1} not found.", callerName, uid);
			}
			return result;
		}

		private static bool IsDriverValidFor(ISpecifiesOfflineDevice configuration, DanteDeviceDriver driver)
		{
			return configuration.DeviceLink.Contract.DeviceIsContractuallyValid(driver);
		}

		/// <summary>
		/// Returns null for null event arguments or an unknown UID, so event handlers can skip
		/// announcing. ConfigUId is cast to ushort because configurations are looked up by a ushort
		/// UID.
		/// </summary>
		private static OfflineDevice BuildOfflineDevice(ConfigurationEventArgs eventArgs)
		{
			if (eventArgs == null)
			{
				return null;
			}
			ISpecifiesOfflineDevice configuration = GetConfiguration((ushort)eventArgs.ConfigUId);
			if (configuration == null)
			{
				return null;
			}
			return configuration.BuildOfflineDevice();
		}

		/// <summary>
		/// A constant protocol version that clients can query.
		/// </summary>
		int IOfflineSetupService.OfflineSetupServiceVersion()
		{
			return 1;
		}

		string[] IOfflineSetupService.GetSupportedDeviceClassifications()
		{
			return Singleton<SupportedDeviceClassificationsProvider>.Instance.AllSupportedDeviceClassifications.Select((DanteDeviceClassification classification) => classification.Name)
				.ToArray();
		}

		/// <summary>
		/// Builds a new snapshot of every configuration on each call; with no configurations the
		/// result is an empty array.
		/// </summary>
		OfflineDevice[] IOfflineSetupService.GetOfflineDevices()
		{
			return (from configuration in offlineDeviceConfigurator.AllOfflineDeviceConfigurations
				select configuration.BuildOfflineDevice()).ToArray();
		}

		/// <summary>
		/// Returns null with a warning when the classification name does not resolve or the
		/// configurator creates nothing; otherwise returns the new configuration as an
		/// OfflineDevice.
		/// </summary>
		OfflineDevice IOfflineSetupService.CreateUnassignedOfflineDevice(string classificationName)
		{
			DanteDeviceClassification deviceClassification = ResolveClassification(classificationName);
			if (deviceClassification == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to resolve a valid Dante device classification from \"{0}\".", classificationName);
				return null;
			}
			infoTraceSource.TraceEvent(TraceEventType.Information, 0, "Creating new offline Dante device configuration with classification {0}.", deviceClassification);
			ISpecifiesOfflineDevice specifiesOfflineDevice = offlineDeviceConfigurator.CreateConfiguration(deviceClassification);
			if (specifiesOfflineDevice == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to create a new unassigned offline device configuration ({0}).", deviceClassification);
				return null;
			}
			traceSource.TraceEvent(TraceEventType.Information, 0, "Prepared new unassigned offline device configuration {0}.", specifiesOfflineDevice);
			return specifiesOfflineDevice.BuildOfflineDevice();
		}

		/// <summary>
		/// A null result and a warning come from either the driver lookup or the configurator's
		/// AddDanteDevice; the warning names the stage that failed.
		/// </summary>
		OfflineDevice IOfflineSetupService.CreateAssignedOfflineDevice(string deviceDriverName, string classificationName)
		{
			DanteDeviceDriver deviceDriver = FindDeviceDriverByClassification(deviceDriverName, classificationName);
			if (deviceDriver == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to resolve \"{0}\" to a Dante device driver.", deviceDriverName);
				return null;
			}
			infoTraceSource.TraceEvent(TraceEventType.Information, 0, "Creating offline device configuration for Dante device {0}.", deviceDriver);
			ISpecifiesOfflineDevice specifiesOfflineDevice = offlineDeviceConfigurator.AddDanteDevice(deviceDriver);
			if (specifiesOfflineDevice == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to create a new configuration for Dante device driver: \"{0}\".", deviceDriverName);
				return null;
			}
			traceSource.TraceEvent(TraceEventType.Information, 0, "Prepared new offline device configuration assigned to device driver: {0}.", deviceDriverName);
			return specifiesOfflineDevice.BuildOfflineDevice();
		}

		/// <summary>
		/// The configurator's boolean result is returned unchanged, and a failure is also traced as
		/// a warning.
		/// </summary>
		bool IOfflineSetupService.DeleteOfflineDevice(ushort uid)
		{
			infoTraceSource.TraceEvent(TraceEventType.Information, 0, "Deleting offline Dante device configuration with UID {0}.", uid);
			if (!offlineDeviceConfigurator.DeleteConfiguration(uid))
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to delete any device configuration with UID {0}.", uid);
				return false;
			}
			traceSource.TraceEvent(TraceEventType.Information, 0, "Deleted device configuration with UID {0}.", uid);
			return true;
		}

		/// <summary>
		/// Checks run in order: the configuration must exist, a driver with the name must satisfy
		/// that configuration's contract, and no configuration may already hold that driver. The
		/// third check rejects any existing assignment, including one to this same UID. Only then
		/// is ReassignConfiguration called.
		/// </summary>
		bool IOfflineSetupService.ReassignOfflineDevice(ushort uid, string deviceDriverName)
		{
			ISpecifiesOfflineDevice offlineDeviceConfiguration = GetConfiguration(uid);
			if (offlineDeviceConfiguration == null)
			{
				return false;
			}
			DanteDeviceDriver danteDeviceDriver = FindDeviceDriver(deviceDriverName, offlineDeviceConfiguration);
			if (danteDeviceDriver == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to resolve \"{0}\" to a Dante device driver.", deviceDriverName);
				return false;
			}
			// A non-null result means the driver already belongs to the configuration whose UID
			// the warning reports.
			ISpecifiesOfflineDevice arg = GetConfigurationForDriver(danteDeviceDriver);
			if (arg != null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed due to an existing assignment of specified device to offline device configuration at {0}.", arg.Uid);
				return false;
			}
			infoTraceSource.TraceEvent(TraceEventType.Information, 0, "Reassigning [{0}] with {1}.", offlineDeviceConfiguration, danteDeviceDriver);
			if (!offlineDeviceConfigurator.ReassignConfiguration(uid, danteDeviceDriver))
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to reassign offline device configuration {0}.", offlineDeviceConfiguration.Uid);
				return false;
			}
			traceSource.TraceEvent(TraceEventType.Information, 0, "Reassigned offline device configuration {0}.", offlineDeviceConfiguration.Uid);
			return true;
		}

		/// <summary>
		/// Like deletion, the configurator's result is returned unchanged and traced.
		/// </summary>
		bool IOfflineSetupService.DeassignOfflineDevice(ushort uid)
		{
			infoTraceSource.TraceEvent(TraceEventType.Information, 0, "Deassigning offline Dante device configuration with UID {0}.", uid);
			if (!offlineDeviceConfigurator.DeassignConfiguration(uid))
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to deassign at UID {0}.", uid);
				return false;
			}
			traceSource.TraceEvent(TraceEventType.Information, 0, "Unmade assignment at {0}.", uid);
			return true;
		}

		/// <summary>
		/// Only non-networked configurations that already have a linked device may have their
		/// channel counts changed; for example, uid 5 with 8 inputs and 2 outputs becomes
		/// Capabilities(false, 8, 2) and goes to Reconfigure.
		/// </summary>
		bool IOfflineSetupService.ConfigureGenericDeviceConfiguration(ushort uid, uint inputCount, uint outputCount)
		{
			ISpecifiesOfflineDevice offlineDeviceConfiguration = GetConfiguration(uid);
			if (offlineDeviceConfiguration == null)
			{
				return false;
			}
			if (offlineDeviceConfiguration.IsNetworked)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Cannot reconfigure generic device at {0} because it is flagged as networked.", offlineDeviceConfiguration);
				return false;
			}
			if (offlineDeviceConfiguration.LinkedDevice == null)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "No device to reconfigure at {0}.", offlineDeviceConfiguration);
				return false;
			}
			// The unsigned counts are cast to int because Capabilities takes int channel counts.
			Capabilities capabilities = new Capabilities(isNetworked: false, (int)inputCount,
				(int)outputCount);
			infoTraceSource.TraceEvent(TraceEventType.Information, 0, "Reconfiguring [{0}] with {1}.", offlineDeviceConfiguration, capabilities);
			if (!offlineDeviceConfigurator.Reconfigure(uid, capabilities))
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to reconfigure device at configuration {0}.", uid);
				return false;
			}
			traceSource.TraceEvent(TraceEventType.Information, 0, "Reconfigured device at configuration {0} with {1} input(s) and {2} output(s).", uid, inputCount, outputCount);
			return true;
		}

		/// <summary>
		/// The device is built once before announcing, and each callback receives that same
		/// snapshot. Nothing is announced when the configuration can no longer be found.
		/// </summary>
		private void OnConfigurationAdded(object sender, ConfigurationEventArgs e)
		{
			OfflineDevice offlineDevice = BuildOfflineDevice(e);
			if (offlineDevice != null)
			{
				base.MakeAnnouncement(delegate(IOfflineSetupServiceCallback callback)
				{
					callback.HandleNewConfigurationPrepared(offlineDevice);
				});
			}
		}

		/// <summary>
		/// Only the UID is sent, because the deleted configuration can no longer be built into an
		/// OfflineDevice.
		/// </summary>
		private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
		{
			base.MakeAnnouncement(delegate(IOfflineSetupServiceCallback callback)
			{
				callback.HandleConfigurationDeleted((ushort)e.ConfigUId);
			});
		}

		/// <summary>
		/// No payload is sent, so clients learn only that the collection changed and need to query
		/// it again, for example with GetOfflineDevices.
		/// </summary>
		private void OnConfigurationCollectionChanged(object sender, EventArgs e)
		{
			base.MakeAnnouncement(delegate(IOfflineSetupServiceCallback callback)
			{
				callback.HandleCollectionUpdated();
			});
		}

		private void OnConfigurationUpdated(object sender, ConfigurationEventArgs e)
		{
			OfflineDevice offlineDevice = BuildOfflineDevice(e);
			if (offlineDevice != null)
			{
				base.MakeAnnouncement(delegate(IOfflineSetupServiceCallback callback)
				{
					callback.HandleConfigurationUpdated(offlineDevice);
				});
			}
		}

		/// <summary>
		/// Property changes go out through the same HandleConfigurationUpdated callback as full
		/// updates, so clients handle both the same way.
		/// </summary>
		private void OnConfigurationPropertiesChanged(object sender, ConfigurationEventArgs e)
		{
			OfflineDevice offlineDevice = BuildOfflineDevice(e);
			if (offlineDevice != null)
			{
				base.MakeAnnouncement(delegate(IOfflineSetupServiceCallback callback)
				{
					callback.HandleConfigurationUpdated(offlineDevice);
				});
			}
		}
	}
}
