using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;


namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Contains extension methods on <see cref="IEnumerable{T}"/>,
	/// where T is <see cref="DeviceDriverFactory"/>.
	/// </summary>
	internal static class SolutionSetBuilderType
	{
		/// <summary>
		/// Maps between driver <see cref="Classification"/>
		/// and <see cref="Type"/> for each element.
		/// </summary>
		public static Dictionary<Classification, Type>
		AllocateTemplate(
			this IEnumerable<DeviceDriverFactory> parentName)
		{
			// ToDictionary throws ArgumentException if two factories share a classification.
			return parentName.ToDictionary(c =>c.DeviceClassification, c => c.DeviceType);
		}

		/// <summary>
		/// Finds the elements with a class that indicates some
		/// degree of semantic equivalence with a specific
		/// <see cref="BrowsedDeviceProperties"/> object.
		/// </summary>
		public static DeviceDriverFactory[] CheckAction(
			this IEnumerable<DeviceDriverFactory> parentName,
			BrowsedDeviceProperties lastSyncObject)
		{
			SelectionEventArgsBuilderType e = new SelectionEventArgsBuilderType();
			e.parentName = lastSyncObject;
			DeviceDriverFactory[] c;

			c = parentName.Where(e.ClearCommand).ToArray();

			return c;
		}

		/// <summary>
		/// Finds the first <see cref="Type"/> that represents a
		/// generic device driver if any exists, otherwise returns null.
		/// </summary>
		public static Type DetachMethod(
			this IEnumerable<DeviceDriverFactory> parentName)
		{
			// Picks the first generic factory in enumeration order, so source order decides when
			// several exist.
			DeviceDriverFactory c = parentName.FirstOrDefault(
				d => d.DeviceClassification.IsGeneric);

			if (null == c)
			{
				return null;
			}
			else
			{
				return c.DeviceType;
			}
		}


		private sealed class SelectionEventArgsBuilderType
		{
			public BrowsedDeviceProperties parentName;

			public bool ClearCommand(DeviceDriverFactory parentName)
			{
				DanteDeviceClassification c = parentName.DeviceClassification;
				// Factories without a Dante classification never match.
				return (null != c) && (c.CheckBrowsedDevice(this.parentName));
			}
		}
	}
}
