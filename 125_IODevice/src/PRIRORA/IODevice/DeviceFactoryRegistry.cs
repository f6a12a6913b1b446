/*
 * Keeps one lazily created, process-wide list of device-driver factories. Register adds a factory
 * once, under a lock on the list, and then raises SupportedClassificationsChanged. Lookups
 * enumerate an array copy of the list, so they never hold the lock while querying factories.
 * GetFactoryAndDeviceType picks the first factory, in registration order, that supports a
 * classification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
	public class DeviceFactoryRegistry
	{
		public static readonly SeverityTraceSource Trace = new SeverityTraceSource("IODevice.DeviceFactoryRegistry");

		private static readonly Lazy<DeviceFactoryRegistry> m_lazyInstance = new Lazy<DeviceFactoryRegistry>(() => new DeviceFactoryRegistry());

		public static DeviceFactoryRegistry Instance => m_lazyInstance.Value;

		readonly List<ICreatesDeviceDrivers> m_factories = new List<ICreatesDeviceDrivers>();

		private DeviceFactoryRegistry()
		{
		}

		public IEnumerable<ICreatesDeviceDrivers> Factories
		{
			// The copy lets callers enumerate while other threads register.
			get { lock (m_factories) return m_factories.ToArray(); }
		}

		public Classification[] SupportedClassifications
		{
			// Classifications offered by several factories appear once per factory, not
			// deduplicated.
			get { return Factories.SelectMany(f => f.SupportedClassifications.Keys).ToArray(); }
		}

		public event EventHandler<ClassificationsValueEventArgs> SupportedClassificationsChanged;

		void OnSupportedClassificationsChanged()
		{
			var eventHandler = SupportedClassificationsChanged;

			if (eventHandler != null)
			{
				eventHandler(this, new ClassificationsValueEventArgs(SupportedClassifications));
			}
		}

		public bool Register(ICreatesDeviceDrivers factory)
		{
			lock(m_factories)
			{
				if(m_factories.Contains(factory))
				{
					return false;
				}

				m_factories.Add(factory);

				// Handlers run while the lock is held; reading SupportedClassifications re-enters
				// the same lock, which Monitor permits on the owning thread.
				OnSupportedClassificationsChanged();
			}

			return true;
		}

		/// <summary>
		/// Returns null when no factory matches; if one factory lists the classification more than
		/// once, its first entry's type is used.
		/// </summary>
		public Tuple<ICreatesDeviceDrivers, Type> GetFactoryAndDeviceType(Classification classification)
		{
			return Factories
				.Select(f => new { factory = f, matches = f.SupportedClassifications.Where(c => c.Key.Equals(classification)).Select(c => c.Value).ToArray() })
				.Where(dc => dc.matches.Length > 0)
				.Select(dc => Tuple.Create(dc.factory, dc.matches[0]))
				.FirstOrDefault();
		}
	}
}
