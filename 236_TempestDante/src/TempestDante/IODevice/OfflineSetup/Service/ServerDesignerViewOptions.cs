/*
 * Exposes offline Dante device configurations as a single-instance service with client callbacks.
 * Each request resolves names to classifications or device drivers, delegates to a configurator
 * shared by all instances, traces the outcome and returns null or false on any failure. The
 * configurator lives in a static field that the service descriptor's importing constructor
 * assigns, so that constructor must run before any service instance is created. Each instance
 * subscribes to the configurator's change events and relays them to clients as announcements, and
 * disposing the instance removes those subscriptions again.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Timers;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Service;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Service
{
	internal class AssemblyInfoAttribute : System.Attribute
	{
		public AssemblyInfoAttribute(string str){}
	} 

	/// <summary>
	/// A single instance with ConcurrencyMode.Multiple serves every client, so calls can run in
	/// parallel against the shared configurator.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, AddressFilterMode = AddressFilterMode.Any, ConcurrencyMode = ConcurrencyMode.Multiple, MaxItemsInObjectGraph = int.MaxValue)]
	internal sealed class OfflineSetupService : ServiceWithCallback<IOfflineSetupServiceCallback>, IOfflineSetupService
	{   
		/// <summary>
		/// Initialising these with TraceCategory works although the constant is declared further
		/// down, because constants are resolved at compile time.
		/// </summary>
		private static readonly SeverityTraceSource     traceSource                 = new SeverityTraceSource(TraceCategory);

		/// <summary>
		/// Informational traces go to this separate "(info)" source at Information level, while
		/// warnings and results use traceSource.
		/// </summary>
		private static readonly SeverityTraceSource     traceSourceInfo             = new SeverityTraceSource(TraceCategory + "(info)", SourceLevels.Information);

		/// <summary>
		/// Static and assigned only by OfflineSetupServiceDescriptor, so every instance shares one
		/// configurator.
		/// </summary>
		private static IConfiguresOfflineDevices offlineDeviceConfigurator;

		public const int OfflineSetupServiceVersionNumber = 1;

		private const string        TraceCategory           = "TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService";

		/// <summary>
		/// This dereferences the static configurator, so it throws if the descriptor has not
		/// assigned it yet.
		/// </summary>
		public OfflineSetupService() : base(TraceCategory, traceSource)
		{
			offlineDeviceConfigurator.ConfigurationAdded        += ConfigurationAddedHandler;
			offlineDeviceConfigurator.ConfigurationDeleted      += ConfigurationDeletedHandler;
			offlineDeviceConfigurator.ConfigurationCollectionChanged            += ConfigurationCollectionChangedHandler;
			offlineDeviceConfigurator.ConfigurationUpdated      += ConfigurationUpdatedHandler;
			offlineDeviceConfigurator.ConfigurationPropertiesChanged += ConfigurationPropertiesChangedHandler;
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// A finalizer-path call skips the unsubscription, but the finally block still runs
				// base.Dispose.
				if (!disposing) return;
				offlineDeviceConfigurator.ConfigurationAdded                        -= ConfigurationAddedHandler;
				offlineDeviceConfigurator.ConfigurationDeleted                      -= ConfigurationDeletedHandler;
				offlineDeviceConfigurator.ConfigurationCollectionChanged            -= ConfigurationCollectionChangedHandler;
				offlineDeviceConfigurator.ConfigurationUpdated                      -= ConfigurationUpdatedHandler;
				offlineDeviceConfigurator.ConfigurationPropertiesChanged            -= ConfigurationPropertiesChangedHandler;
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// This expects configSpec to have a DeviceLink and checks the driver against that link's
		/// contract.
		/// </summary>
		private static bool IsDriverValidForConfiguration(ISpecifiesOfflineDevice configSpec, DanteDeviceDriver device)
		{
			return configSpec.DeviceLink.Contract.DeviceIsContractuallyValid(device);
		}		

		private static DanteDeviceClassification ResolveClassification(string deviceClassification)
		{
			return DeviceClassificationsResolver.ResolveNameToClassification(deviceClassification, true);
		}

		/// <summary>
		/// Without except, the first driver found for the name is returned; with except, the result
		/// is the first driver that the configuration's contract accepts, and null if none match.
		/// </summary>
		private static DanteDeviceDriver FindDeviceDriver(string driver, ISpecifiesOfflineDevice except = null)
		{
			DanteDeviceDriver[] devices = DeviceDriverLookup.Instance.GetDeviceDrivers(driver, true);
			return except == null ? devices.FirstOrDefault() : devices.FirstOrDefault(device => IsDriverValidForConfiguration(except, device));
		}

		private static DanteDeviceDriver FindDeviceDriverOfClassification(string driver, string deviceClassification)
		{
			DanteDeviceDriver[] devices = DeviceDriverLookup.Instance.GetDeviceDrivers(driver, true);
			DanteDeviceClassification resolvedClass = ResolveClassification(deviceClassification);
			// An unresolvable classification does not reject the request; it falls back to the
			// first driver for the name, whatever its classification.
			return (resolvedClass == null) ? devices.FirstOrDefault() : devices.FirstOrDefault(device => device.Classification.Equals(resolvedClass));
		}

		private static ISpecifiesOfflineDevice FindConfigurationOfDevice(DanteDeviceDriver device)
		{
			return offlineDeviceConfigurator.GetOfflineDeviceConfiguration(device);
		}

		/// <summary>
		/// CallerMemberName puts the calling interface method's name into the warning, so a lookup
		/// miss can be traced to its caller.
		/// </summary>
		private static ISpecifiesOfflineDevice GetConfiguration(ushort configUID, [System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
		{
			var offlineDeviceConfig = offlineDeviceConfigurator.GetOfflineDeviceConfiguration(configUID);
			if (offlineDeviceConfig == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "{0}: configuration {1} not found.", methodName, configUID);
				return null;
			}
			return offlineDeviceConfig;
		}

		private static OfflineDevice BuildOfflineDeviceFromEvent(ConfigurationEventArgs cea)
		{
			if (cea == null) return null;
			// The explicit name replaces the caller name, so warnings from the event handlers all
			// read "BuildOfflineDevice".
			var offlineDeviceConfig = GetConfiguration((ushort)cea.ConfigUId, "BuildOfflineDevice");
			return offlineDeviceConfig?.BuildOfflineDevice();
		}

		#region IOfflineSetupService methods

		int IOfflineSetupService.OfflineSetupServiceVersion()
		{
			return OfflineSetupServiceVersionNumber;
		}

		string[] IOfflineSetupService.GetSupportedDeviceClassifications()
		{
			// Only the classification names are returned, and they are the strings that
			// ResolveClassification later maps back to objects.
			return Singleton<SupportedDeviceClassificationsProvider>.Instance
				.AllSupportedDeviceClassifications
				.Select(deviceClassification => deviceClassification.Name)
				.ToArray();
		}

		OfflineDevice[] IOfflineSetupService.GetOfflineDevices()
		{
			// Each stored configuration is rebuilt into a fresh OfflineDevice on every call.
			return offlineDeviceConfigurator
				.AllOfflineDeviceConfigurations
				.Select(offlineDeviceConfiguration => offlineDeviceConfiguration.BuildOfflineDevice())
				.ToArray();
		}

		/// <summary>
		/// caps is null for non-generic devices, leaving the configurator to choose capabilities
		/// for the classification. Both a failed name resolution and a failed creation are traced
		/// and yield null.
		/// </summary>
		private OfflineDevice CreateUnassignedConfiguration(string deviceClassification, Capabilities caps)
		{
			var danteDeviceClassification = ResolveClassification(deviceClassification);
			if (danteDeviceClassification == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to resolve a valid Dante device classification from \"{0}\".", deviceClassification);
				return null;
			}

			traceSourceInfo.TraceEvent(TraceEventType.Information, 0, "Creating new offline Dante device configuration with classification {0}.", danteDeviceClassification);

			var offlineDeviceConfig = offlineDeviceConfigurator.CreateConfiguration(danteDeviceClassification, caps);
			if (offlineDeviceConfig == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to create a new unassigned offline device configuration ({0}).", danteDeviceClassification);
				return null;
			}

			traceSource.TraceEvent(TraceEventType.Information, 0, "Prepared new unassigned offline device configuration {0}.", offlineDeviceConfig);

			return offlineDeviceConfig.BuildOfflineDevice();
		}

		OfflineDevice IOfflineSetupService.CreateUnassignedOfflineDevice(string deviceClassification)
		{
			return CreateUnassignedConfiguration(deviceClassification, null);
		}

        OfflineDevice IOfflineSetupService.CreateUnassignedGenericOfflineDevice(int inputs, int outputs)
		{
			// The classification name is fixed as "Generic", and the capabilities are
			// single-channel with the caller's input and output counts.
			return CreateUnassignedConfiguration("Generic", new Capabilities(false, inputs, outputs));
		}

		OfflineDevice IOfflineSetupService.CreateAssignedOfflineDevice(string driver, string deviceClassification)
		{
			// The driver is matched by name and classification, so an unknown classification still
			// yields the first driver with that name.
			var danteDeviceDriver = FindDeviceDriverOfClassification(driver, deviceClassification);

			if (danteDeviceDriver == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to resolve \"{0}\" to a Dante device driver.", driver);
				return null;
			}

			traceSourceInfo.TraceEvent(TraceEventType.Information, 0, "Creating offline device configuration for Dante device {0}.", danteDeviceDriver);

			// The failure trace below reports the driver name the caller passed, not the resolved
			// driver.
			var offlineDeviceConfig = offlineDeviceConfigurator.AddDanteDevice(danteDeviceDriver);
			if (offlineDeviceConfig == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to create a new configuration for Dante device driver: \"{0}\".", driver);
				return null;
			}
			traceSource.TraceEvent(TraceEventType.Information, 0, "Prepared new offline device configuration assigned to device driver: {0}.", driver);

			return offlineDeviceConfig.BuildOfflineDevice();
		}

		bool IOfflineSetupService.DeleteOfflineDevice(ushort configUID)
		{
			traceSourceInfo.TraceEvent(TraceEventType.Information, 0, "Deleting offline Dante device configuration with UID {0}.", configUID);

			// The configurator's boolean result is passed back unchanged, and false means no
			// configuration had that UID or the delete was refused.
			if  (!offlineDeviceConfigurator.DeleteConfiguration(configUID))
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to delete any device configuration with UID {0}.", configUID);
				return false;
			}
			
			traceSource.TraceEvent(TraceEventType.Information, 0, "Deleted device configuration with UID {0}.", configUID);
			return true;
		}

		bool IOfflineSetupService.ReassignOfflineDevice(ushort configUID, string driver)
		{
			// Four checks run in order: the configuration must exist, the driver must satisfy its
			// contract, the driver must not belong to any configuration, and the configurator must
			// accept the change.
			var offlineDeviceConfig = GetConfiguration(configUID);
			if (offlineDeviceConfig == null)
			{
				return false;
			}

			var danteDeviceDriver = FindDeviceDriver(driver, offlineDeviceConfig);

			if (danteDeviceDriver == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to resolve \"{0}\" to a Dante device driver.", driver);
				return false;
			}

			// Any existing owner blocks the reassignment, including this same configuration if the
			// driver is already assigned to it.
			var other = FindConfigurationOfDevice(danteDeviceDriver);
			if (other != null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed due to an existing assignment of specified device to offline device configuration at {0}.", other.Uid);
				return false;
			}

			traceSourceInfo.TraceEvent(TraceEventType.Information, 0, "Reassigning [{0}] with {1}.", offlineDeviceConfig, danteDeviceDriver);

			if (!offlineDeviceConfigurator.ReassignConfiguration(configUID, danteDeviceDriver))
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to reassign offline device configuration {0}.", offlineDeviceConfig.Uid);
				return false;
			}

			traceSource.TraceEvent(TraceEventType.Information, 0, "Reassigned offline device configuration {0}.", offlineDeviceConfig.Uid);
			return true;
		}

		bool IOfflineSetupService.DeassignOfflineDevice(ushort configUID)
		{
			traceSourceInfo.TraceEvent(TraceEventType.Information, 0, "Deassigning offline Dante device configuration with UID {0}.", configUID);

			// As with delete, false from the configurator is only traced and returned, and nothing
			// is rolled back.
			if  (!offlineDeviceConfigurator.DeassignConfiguration(configUID))
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to deassign at UID {0}.", configUID);
				return false;
			}
			
			traceSource.TraceEvent(TraceEventType.Information, 0, "Unmade assignment at {0}.", configUID);
			return true;
		}

		bool IOfflineSetupService.ConfigureGenericDeviceConfiguration(ushort configUID, uint inputs, uint outputs)
		{
			var config = GetConfiguration(configUID);
			if (config == null)
			{
				return false;
			}

			// Networked configurations are refused, so only configurations not flagged as
			// networked can have their channel counts changed here.
			if (config.IsNetworked)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Cannot reconfigure generic device at {0} because it is flagged as networked.", config);
				return false;
			}

            // A configuration with no linked device has nothing to reconfigure, and this case is
            // traced as an error rather than a warning.
            if (config.LinkedDevice == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "No device to reconfigure at {0}.", config);
                return false;
            }

            // The unsigned counts are cast to int, and the new capabilities are always
            // single-channel.
            var newCaps = new Capabilities(isMultiChannel:false, inputCount:(int)inputs, outputCount:(int)outputs);

			traceSourceInfo.TraceEvent(TraceEventType.Information, 0, "Reconfiguring [{0}] with {1}.", config, newCaps);

			// A reconfiguration the configurator does not accept is reported as a failure.
			if (!offlineDeviceConfigurator.Reconfigure(configUID, newCaps))
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to reconfigure device at configuration {0}.", configUID);
				return false;
			}
			traceSource.TraceEvent(TraceEventType.Information, 0, "Reconfigured device at configuration {0} with {1} input(s) and {2} output(s).", configUID, inputs, outputs);

			return true;
		}

		#endregion

		#region Config change change handlers
		/// <summary>
		/// If the configuration has already gone when the event arrives, the builder returns null
		/// and no announcement is sent.
		/// </summary>
		private void ConfigurationAddedHandler(object sender, ConfigurationEventArgs cea)
		{
			var config = BuildOfflineDeviceFromEvent(cea);
			if (config == null) return;
			MakeAnnouncement(callback => callback.HandleNewConfigurationPrepared(config));
		}

		private void ConfigurationDeletedHandler(object sender, ConfigurationEventArgs cea)
		{
			// Only the UID is announced, since the deleted configuration can no longer be looked
			// up and built.
			MakeAnnouncement(callback => callback.HandleConfigurationDeleted((ushort)cea.ConfigUId));
		}

		private void ConfigurationCollectionChangedHandler(object sender, System.EventArgs args)
		{
			// This carries no payload, so clients must fetch the collection again, for example
			// through GetOfflineDevices.
			MakeAnnouncement(callback => callback.HandleCollectionUpdated());
        }

		private void ConfigurationUpdatedHandler(object sender, ConfigurationEventArgs cea)
		{
			var config = BuildOfflineDeviceFromEvent(cea);
			if (config == null) return;
			// Updates are announced with the full rebuilt device, not with a description of what
			// changed.
			MakeAnnouncement(callback => callback.HandleConfigurationUpdated(config));
		}

		private void ConfigurationPropertiesChangedHandler(object sender, ConfigurationEventArgs cea)
		{
			var config = BuildOfflineDeviceFromEvent(cea);
			if (config == null) return;
			// Property changes reuse HandleConfigurationUpdated, so clients see these the same way
			// as full updates.
			MakeAnnouncement(callback => callback.HandleConfigurationUpdated(config));
		}
		
		#endregion

		#region Service descriptor

		/// <summary>
		/// The MEF export lets the service host discover this descriptor. Constructing it is what
		/// supplies the static configurator, and this must happen before any OfflineSetupService is
		/// created.
		/// </summary>
		[Export(typeof(IDescribesService))]
		private class OfflineSetupServiceDescriptor : ServiceDescriptor<OfflineSetupService, IOfflineSetupService>
		{
			/// <summary>
			/// MEF injects the configurator, and the constructor overwrites the shared static field
			/// each time a descriptor is built.
			/// </summary>
			[ImportingConstructor]
			private OfflineSetupServiceDescriptor(IConfiguresOfflineDevices service) { offlineDeviceConfigurator = service; }
		}
		#endregion
    }
}
