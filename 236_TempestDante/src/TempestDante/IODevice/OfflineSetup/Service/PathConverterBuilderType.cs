/*
 * Exposes five MEF-imported offline device services through one shared part. MEF builds it with
 * its importing constructor, which stores each import and publishes the object as the static
 * Instance. Code outside composition then reaches each import through a matching read-only
 * property. Instance stays null until the container has constructed this part.
 */
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Service
{
	/// <summary>
	/// keep MEF composition related features here
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IServerBootstrapComponent))]
	[Export]
	sealed class PathConverterBuilderType : IServerBootstrapComponent
	{
		/// <summary>
		/// Each field is set once in the constructor and never reassigned.
		/// </summary>
		readonly IConfiguresOfflineDevices offlineDevicesConfigurator;
		readonly IAppliesOfflineDevicesSettings offlineDevicesSettingsApplier;
		readonly DeviceClassificationsResolver deviceClassificationsResolver;
		readonly DeviceDriverLookup deviceDriverLookup;
		readonly SupportedDeviceClassificationsProvider supportedClassificationsProvider;

		/// <summary>
		/// MEF calls this private constructor by reflection, filling every parameter from the
		/// container.
		/// </summary>
		[ImportingConstructor]
		PathConverterBuilderType(	[Import] IConfiguresOfflineDevices configurator,
									[Import] IAppliesOfflineDevicesSettings settingsApplier,
									[Import] DeviceClassificationsResolver classificationsResolver,
									[Import] DeviceDriverLookup driverLookup,
									[Import] SupportedDeviceClassificationsProvider classificationsProvider) {
			// Publishing here lets non-MEF code find this shared part without importing it.
			Instance = this;
			// hold on to importables
			offlineDevicesConfigurator = configurator;
			offlineDevicesSettingsApplier = settingsApplier;
			deviceClassificationsResolver = classificationsResolver;
			deviceDriverLookup = driverLookup;
			supportedClassificationsProvider = classificationsProvider;
		}

		/// <summary>
		/// Only this class sets it, and each construction overwrites the previous value.
		/// </summary>
		public static PathConverterBuilderType Instance { get; private set; }
		/// <summary>
		/// Each property returns its stored import as is; names don't reflect their types.
		/// </summary>
		public IConfiguresOfflineDevices CleanQueueAndClearCommand { get { return offlineDevicesConfigurator; } }
		public IAppliesOfflineDevicesSettings CloseTemplateAndClearCommand { get { return offlineDevicesSettingsApplier; } }
		public DeviceClassificationsResolver OrderMenuItemAndClearCommand { get { return deviceClassificationsResolver; } }
		public DeviceDriverLookup SelectAssemblyAndClearCommand {
			get {return deviceDriverLookup; }
		}
		public SupportedDeviceClassificationsProvider BatchBuildTeltanexAndClearCommand { get { return supportedClassificationsProvider; } }
	}	// end of class PathConverterBuilderType
	
}	// end of namespace
