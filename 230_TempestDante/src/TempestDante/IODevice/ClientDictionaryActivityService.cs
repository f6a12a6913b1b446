/*
 * Extension methods that query device driver factories by their classification: they map
 * classifications to driver types, select the factories that accept a browsed device, and find the
 * type of the generic factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
	internal static class ClientDictionaryActivityService
	{
		public static Dictionary<Classification, Type> BuildMemory(this IEnumerable<DeviceDriverFactory> factories)
		{
			// ToDictionary throws if two factories share a classification or if a classification
			// is null.
			return factories.ToDictionary<DeviceDriverFactory, Classification, Type>(t => t.DeviceClassification, t => t.DeviceType);
		}

		public static DeviceDriverFactory[] ClonePane(this IEnumerable<DeviceDriverFactory> factories, BrowsedDeviceProperties browsedDevice)
		{
			return (from builder in factories
				let classification = builder.DeviceClassification
				where classification != null && classification.CheckBrowsedDevice(browsedDevice)
				select builder).ToArray();
		}

		public static Type LoadActivity(this IEnumerable<DeviceDriverFactory> factories)
		{
			// Each factory's classification is dereferenced here, so every factory must have one;
			// null is returned when no factory is generic.
			DeviceDriverFactory instance = factories.FirstOrDefault(t => t.DeviceClassification.IsGeneric);
			return instance?.DeviceType;
		}
	}
}
