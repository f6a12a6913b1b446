using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.LiveStageBox;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace LiveStageBox
{
	/// <summary>
	///		<see cref="ICreatesDeviceDrivers"/> implementation that can create instances of
	///		<see cref="StageBoxDeviceDriver"/> in response to requests.
	/// </summary>
	/// <threadsafety static="true" instance="true"/>
	internal class StageBoxDriverFactory : ICreatesDeviceDrivers
	{
		/// <summary>
		///     A dictionary of stage box type that we can construct, and function to create them.
		/// </summary>
		private static readonly Dictionary<Type, Func<IHostsDevices, ushort, StageBoxDeviceDriver>> driverConstructors =
			new Dictionary<Type, Func<IHostsDevices, ushort, StageBoxDeviceDriver>>

			{
				{
					typeof(D3232DeviceDriver),
					(host, index) => new D3232DeviceDriver(host, index)
				},
				{
					typeof(Ml3232DeviceDriver),
					(host, index) => new Ml3232DeviceDriver(host, index)
				},
				{
					typeof(MlI32DeviceDriver),
					(host, index) => new MlI32DeviceDriver(host, index)
				},
				{
					typeof(MlO32DeviceDriver),
					(host, index) => new MlO32DeviceDriver(host, index)
				}
			};


		/// <summary>
		///     All the various hardware types that this factory supports, and the .net types that it supports for each one.
		/// </summary>
		private static readonly Dictionary<Classification, Type> supportedClassifications = driverConstructors.Keys.ToDictionary(type => type.GetAttribute<DeviceClassificationAttribute>(false).Classification, type => type);

		/// <summary>
		///     Gets the hardware classifications that this factory can construct instances to support, and the .NET type used to
		///     implement them.
		/// </summary>
		Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications
		{
			get
			{
				return supportedClassifications;
			}
		}


		/// <summary>
		///     Object factory method.
		/// </summary>
		DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type deviceType, IHostsDevices host, int index)
		{
			//	Type must be supported
			if (!driverConstructors.ContainsKey(deviceType))
			{
				throw new NotSupportedException(string.Format("Stage box driver factory does not support {0}", deviceType));
			}

			try
			{
				// The narrowing cast keeps only the low 16 bits, so an index of 65536 becomes 0
				// with no error.
				return driverConstructors [deviceType](host, (ushort) index);
			}
			catch (Exception)
			{
				// Something went wrong with the card, so return no driver instead.
				return null;
			}
		}


		/// <summary>
		///     Returns a string representation of this
		///     <see cref="ICreatesDeviceDrivers">device driver factory</see> object.
		/// </summary>
		public override string ToString()
		{
			return "StageBox driver factory";
		}
	}
}
