/*
 * Builds stage box drivers from a driver type chosen by the detector. A static table maps each of
 * four driver types to a constructor delegate. Supported classifications are derived from the same
 * keys, by reading each type's DeviceClassificationAttribute, so the two tables cover the same
 * types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.LiveStageBox;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace LiveStageBox
{
	internal class StageBoxDriverFactory : ICreatesDeviceDrivers
	{
		private static readonly Dictionary<Type, Func<IHostsDevices, ushort, StageBoxDeviceDriver>> s_driverConstructors = new Dictionary<Type, Func<IHostsDevices, ushort, StageBoxDeviceDriver>>
		{
			{typeof(D3232DeviceDriver), CreateD3232},
			{typeof(Ml3232DeviceDriver), CreateMl3232},
			{typeof(MlI32DeviceDriver), CreateMlI32},
			{typeof(MlO32DeviceDriver), CreateMlO32}
		};

		private static StageBoxDeviceDriver CreateD3232(IHostsDevices host, ushort indexOnHost)
		{
			return new D3232DeviceDriver(host, indexOnHost);
		}

		private static StageBoxDeviceDriver CreateMl3232(IHostsDevices host, ushort indexOnHost)
		{
			return new Ml3232DeviceDriver(host, indexOnHost);
		}

		private static StageBoxDeviceDriver CreateMlI32(IHostsDevices host, ushort indexOnHost)
		{
			return new MlI32DeviceDriver(host, indexOnHost);
		}

		private static StageBoxDeviceDriver CreateMlO32(IHostsDevices host, ushort indexOnHost)
		{
			return new MlO32DeviceDriver(host, indexOnHost);
		}

		Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications { get { return s_supportedClassifications; } }

		/// <summary>
		/// An unknown type throws at once. A constructor that fails is logged and turns into a null
		/// result instead of an exception; indexOnHost is cast to ushort before being passed on.
		/// </summary>
		DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type driverType, IHostsDevices host, int indexOnHost)
		{
			if (!s_driverConstructors.ContainsKey(driverType))
			{
				throw new NotSupportedException(string.Format("Stage box driver factory does not support {0}", driverType));
			}

			try
			{
				return s_driverConstructors[driverType](host, (ushort)indexOnHost);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError("Stage box driver factory failed to create {0} at index {1}: {2}", driverType, indexOnHost, ex);
				return null;
			}
		}

		/// <summary>
		/// Declared after s_driverConstructors so that C#'s textual order of static initialisation
		/// fills that table first. Two driver types with the same classification would make
		/// ToDictionary throw.
		/// </summary>
		private static readonly Dictionary<Classification, Type> s_supportedClassifications =
			s_driverConstructors.Keys.ToDictionary(GetClassification, GetDriverType);

		private static Classification GetClassification(Type driverType)
		{
			return driverType.GetAttribute<DeviceClassificationAttribute>(false).Classification;
		}

		private static Type GetDriverType(Type driverType)
		{
			return driverType;
		}

		public override string ToString()
		{
			return "StageBox driver factory";
		}
	}
}
