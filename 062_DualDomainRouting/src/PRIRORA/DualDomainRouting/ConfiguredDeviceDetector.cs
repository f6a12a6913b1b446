/*
 * Keeps a locked set of Dante device drivers that count as configured, and raises events as that
 * set changes. The constructor subscribes to the host's device collection. An integrated device
 * goes through the checkers and the configuration provider before it joins the set and raises
 * DetectedConfiguredDevice. A removed device leaves the set and raises PreConfiguredDeviceRemoved.
 * HandleDualDomainConfigChanged first adds the named device and raises DeviceConfigurationChanged,
 * then drops every member that fails a validator. All set changes happen under a lock on the set
 * itself, and events are raised after that lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.DualDomainRouting
{
	public abstract class ConfiguredDeviceDetector
	{
		/// <summary>
		/// Also serves as the lock object for every read and write of the set; code outside the
		/// class only ever gets copies.
		/// </summary>
		private readonly HashSet<DanteDeviceDriver> configuredDevices = new HashSet<DanteDeviceDriver>();

		/// <summary>
		/// A device is handled only if at least one of these accepts it; an empty array makes
		/// GetDeviceConfiguration return null for every device.
		/// </summary>
		private readonly IChecksDetectedDevices[] checkers;

		/// <summary>
		/// Predicates that every member must pass to survive validation; because this is a HashSet,
		/// adding an equal delegate twice keeps only one entry.
		/// </summary>
		private readonly HashSet<Predicate<DanteDeviceDriver>> validators;

		private readonly IProvidesDualDomainDevices devicesProvider;

		private EventHandler<ConfiguredDualDomainDeviceEventArgs> detectedConfiguredDevice;

		private EventHandler<ConfiguredDualDomainDeviceEventArgs> deviceConfigurationChanged;

		private EventHandler<DanteDeviceEventArgs> preConfiguredDeviceRemoved;

		/// <summary>
		/// The collection's events are not unsubscribed anywhere in this class, so the collection
		/// keeps a reference to the detector from construction on.
		/// </summary>
		protected ConfiguredDeviceDetector(IProvidesDualDomainDevices dualDomainDevicesProvider, DanteDevicesHost danteDevicesHost, params IChecksDetectedDevices[] deviceCheckers)
		{
			PriroraAssert.Assert(dualDomainDevicesProvider != null, "dualDomainDevicesProvider != null");
			PriroraAssert.Assert(danteDevicesHost != null, "danteDevicesHost != null");
			PriroraAssert.Assert(deviceCheckers != null, "deviceCheckers != null");
			checkers = deviceCheckers;
			devicesProvider = dualDomainDevicesProvider;
			validators = new HashSet<Predicate<DanteDeviceDriver>>();
			// Because HasConfiguration is always registered, validation drops any device whose
			// name the provider no longer maps to a configuration.
			AddDeviceDriverValidator(HasConfiguration);
			DeviceCollection hostedDevices = danteDevicesHost.HostedDevices;
			hostedDevices.HostedDeviceIntegrated += OnHostedDeviceIntegrated;
			hostedDevices.RemovedDevice += OnRemovedDevice;
		}

		protected IProvidesDualDomainDevices DualDomainDevicesProvider
		{
            get
			{
				return devicesProvider;
			}
		}

		/// <summary>
		/// Subscribes without a lock: it combines the delegate with the current value and retries
		/// if CompareExchange finds another thread replaced the field in between. The remove
		/// accessors and the other two events follow the same pattern.
		/// </summary>
		public event EventHandler<ConfiguredDualDomainDeviceEventArgs> DetectedConfiguredDevice
		{
            add
			{
				EventHandler<ConfiguredDualDomainDeviceEventArgs> eventHandler = detectedConfiguredDevice;
				EventHandler<ConfiguredDualDomainDeviceEventArgs> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<ConfiguredDualDomainDeviceEventArgs> eventHandler3 = (EventHandler<ConfiguredDualDomainDeviceEventArgs>)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref detectedConfiguredDevice, eventHandler3, eventHandler2);
				}
				while (!ReferenceEquals(eventHandler, eventHandler2));
			}
			remove
			{
				EventHandler<ConfiguredDualDomainDeviceEventArgs> eventHandler = detectedConfiguredDevice;
				EventHandler<ConfiguredDualDomainDeviceEventArgs> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<ConfiguredDualDomainDeviceEventArgs> eventHandler3 = (EventHandler<ConfiguredDualDomainDeviceEventArgs>)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref detectedConfiguredDevice, eventHandler3, eventHandler2);
				}
				while (!ReferenceEquals(eventHandler, eventHandler2));
			}
		}

		public event EventHandler<ConfiguredDualDomainDeviceEventArgs> DeviceConfigurationChanged
		{
            add
			{
				EventHandler<ConfiguredDualDomainDeviceEventArgs> eventHandler = deviceConfigurationChanged;
				EventHandler<ConfiguredDualDomainDeviceEventArgs> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<ConfiguredDualDomainDeviceEventArgs> eventHandler3 = (EventHandler<ConfiguredDualDomainDeviceEventArgs>)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref deviceConfigurationChanged, eventHandler3, eventHandler2);
				}
				while (!ReferenceEquals(eventHandler, eventHandler2));
			}
			remove
			{
				EventHandler<ConfiguredDualDomainDeviceEventArgs> eventHandler = deviceConfigurationChanged;
				EventHandler<ConfiguredDualDomainDeviceEventArgs> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<ConfiguredDualDomainDeviceEventArgs> eventHandler3 = (EventHandler<ConfiguredDualDomainDeviceEventArgs>)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref deviceConfigurationChanged, eventHandler3, eventHandler2);
				}
				while (!ReferenceEquals(eventHandler, eventHandler2));
			}
		}

		public event EventHandler<DanteDeviceEventArgs> PreConfiguredDeviceRemoved
		{
            add
			{
				EventHandler<DanteDeviceEventArgs> eventHandler = preConfiguredDeviceRemoved;
				EventHandler<DanteDeviceEventArgs> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<DanteDeviceEventArgs> eventHandler3 = (EventHandler<DanteDeviceEventArgs>)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref preConfiguredDeviceRemoved, eventHandler3, eventHandler2);
				}
				while (!ReferenceEquals(eventHandler, eventHandler2));
			}
			remove
			{
				EventHandler<DanteDeviceEventArgs> eventHandler = preConfiguredDeviceRemoved;
				EventHandler<DanteDeviceEventArgs> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<DanteDeviceEventArgs> eventHandler3 = (EventHandler<DanteDeviceEventArgs>)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref preConfiguredDeviceRemoved, eventHandler3, eventHandler2);
				}
				while (!ReferenceEquals(eventHandler, eventHandler2));
			}
		}

		protected void AddDeviceDriverValidator(Predicate<DanteDeviceDriver> validator)
		{
			validators.Add(validator);
		}

		/// <summary>
		/// Returns a copy taken under the lock, so callers can enumerate or change it without
		/// racing the detector's own set.
		/// </summary>
		public HashSet<DanteDeviceDriver> ConfiguredDevices
		{
            get
			{
				PriroraAssert.Assert(configuredDevices != null);
				lock (configuredDevices)
				{
					return new HashSet<DanteDeviceDriver>(configuredDevices);
				}
			}
		}

		/// <summary>
		/// Order matters, since the notification may add the device and validation then runs over
		/// the updated set. Example: if the provider now returns null for member "A",
		/// DeviceConfigurationChanged is raised for A, and then validation removes A and raises
		/// PreConfiguredDeviceRemoved.
		/// </summary>
		public void HandleDualDomainConfigChanged(ISpecifiesDualDomainDevice configuration)
		{
			PriroraAssert.Assert(configuration != null);
			NotifyListenersOfConfigChange(configuration);
			ValidateConfiguredDevices();
		}

		public bool DeviceIsConfigured(DanteDeviceDriver danteDeviceDriver)
		{
			PriroraAssert.Assert(danteDeviceDriver != null);
			lock (configuredDevices)
			{
				return configuredDevices.Contains(danteDeviceDriver);
			}
		}

		private void HandleDeviceAdded(DanteDeviceDriver deviceDriver)
		{
			PriroraAssert.Assert(deviceDriver != null);
			ISpecifiesDualDomainDevice deviceConfiguration = GetDeviceConfiguration(deviceDriver);
			// A null configuration means either that no checker accepted the device or that the
			// provider has nothing for its name; the device's own configuration is cleared only in
			// the second case.
			if (deviceConfiguration == null)
			{
				if (checkers.Any(checker => checker.CheckDevice(deviceDriver)))
				{
					deviceDriver.ClearConfguration();
				}
				return;
			}
			lock (configuredDevices)
			{
				// Prevents a repeated integration of the same driver from raising
				// DetectedConfiguredDevice a second time.
				if (configuredDevices.Contains(deviceDriver))
				{
					return;
				}
				configuredDevices.Add(deviceDriver);
			}
			// Raised after the lock is released, so other threads are not blocked on the set while
			// handlers run.
			OnDetectedConfiguredDevice(new ConfiguredDualDomainDeviceEventArgs(deviceDriver, deviceConfiguration));
		}

		private void HandleDeviceRemoved(DanteDeviceDriver deviceDriver)
		{
			PriroraAssert.Assert(deviceDriver != null);
			lock (configuredDevices)
			{
				// A driver that never joined the set, including one without a configuration,
				// leaves without any event.
				if (!configuredDevices.Remove(deviceDriver))
				{
					return;
				}
			}
			OnPreConfiguredDeviceRemoved(new DanteDeviceEventArgs(deviceDriver));
		}

		private void OnHostedDeviceIntegrated(object sender, DeviceEventArgs e)
		{
			// A driver that is not a DanteDeviceDriver becomes null here and reaches the null
			// assertion in the handler.
			HandleDeviceAdded(e.DeviceDriver as DanteDeviceDriver);
		}

		private void OnRemovedDevice(object sender, DeviceEventArgs e)
		{
			HandleDeviceRemoved(e.DeviceDriver as DanteDeviceDriver);
		}

		protected void NotifyListenersOfConfigChange(ISpecifiesDualDomainDevice configuration)
		{
			PriroraAssert.Assert(configuration != null);
			string deviceName = configuration.DeviceName;
			if (deviceName == null)
			{
				return;
			}
			// Only the first driver the lookup returns for the name is used; if none is found,
			// nothing changes and no event is raised.
			DanteDeviceDriver danteDeviceDriver = DeviceDriverLookup.Instance.GetDeviceDrivers(deviceName, false).FirstOrDefault();
			if (danteDeviceDriver == null)
			{
				return;
			}
			// The driver is added without consulting checkers or validators, and the event below
			// is raised whether or not it was already a member.
			lock (configuredDevices)
			{
				if (!configuredDevices.Contains(danteDeviceDriver))
				{
					configuredDevices.Add(danteDeviceDriver);
				}
			}
			OnDeviceConfigurationChanged(new ConfiguredDualDomainDeviceEventArgs(danteDeviceDriver, configuration));
		}

		private void OnDetectedConfiguredDevice(ConfiguredDualDomainDeviceEventArgs e)
		{
			// Copied to a local so that a concurrent unsubscribe between the null check and the
			// call cannot leave a null delegate to invoke.
			EventHandler<ConfiguredDualDomainDeviceEventArgs> eventHandler = detectedConfiguredDevice;
			if (eventHandler != null)
			{
				eventHandler(this, e);
			}
		}

		private void OnDeviceConfigurationChanged(ConfiguredDualDomainDeviceEventArgs e)
		{
			EventHandler<ConfiguredDualDomainDeviceEventArgs> eventHandler = deviceConfigurationChanged;
			if (eventHandler != null)
			{
				eventHandler(this, e);
			}
		}

		private void OnPreConfiguredDeviceRemoved(DanteDeviceEventArgs e)
		{
			EventHandler<DanteDeviceEventArgs> eventHandler = preConfiguredDeviceRemoved;
			if (eventHandler != null)
			{
				eventHandler(this, e);
			}
		}

		/// <summary>
		/// The always-registered validator, which passes while the provider still returns a
		/// configuration for the driver's name.
		/// </summary>
		private bool HasConfiguration(DanteDeviceDriver deviceDriver)
		{
			return DualDomainDevicesProvider.GetConfigurationOfDevice(deviceDriver.Name) != null;
		}

		/// <summary>
		/// Returns true as soon as one predicate rejects the driver.
		/// </summary>
		private bool FailsAnyValidator(DanteDeviceDriver deviceDriver)
		{
			return validators.Any(validator => !validator.Invoke(deviceDriver));
		}

		protected ISpecifiesDualDomainDevice GetDeviceConfiguration(DanteDeviceDriver danteDevice)
		{
			PriroraAssert.Assert(danteDevice != null);
			// The checkers run first, so a device none of them accepts never reaches the provider
			// lookup.
			if (!checkers.Any(checker => checker.CheckDevice(danteDevice)))
			{
				return null;
			}
			return DualDomainDevicesProvider.GetConfigurationOfDevice(danteDevice.Name);
		}

		protected void ValidateConfiguredDevices()
		{
			DanteDeviceDriver[] array;
			lock (configuredDevices)
			{
				// The failing drivers are collected into an array before removal, because removing
				// from a HashSet while enumerating it throws.
				DanteDeviceDriver[] array2 = configuredDevices.Where(FailsAnyValidator).ToArray();
				DanteDeviceDriver[] array3 = array2;
				foreach (DanteDeviceDriver deviceDriver in array3)
				{
					configuredDevices.Remove(deviceDriver);
				}
				array = array2;
			}
			DanteDeviceDriver[] array4 = array;
			// A removal event is raised for each dropped driver after the lock is released.
			foreach (DanteDeviceDriver deviceDriver2 in array4)
			{
				OnPreConfiguredDeviceRemoved(new DanteDeviceEventArgs(deviceDriver2));
			}
		}
	}
}
