/*
 * Defines the health value types used by the system health monitor and serialized with
 * protobuf-net. SysHealthDataType is the abstract base. Its ProtoInclude attributes tie each
 * concrete subclass to a field number, so a value held as the base type serializes and
 * deserializes as its concrete type. Each subclass wraps one value or one array behind private
 * setters and supplies a ToString that the cache uses in trace and console output.
 * SysHealthInfoType names the items that can be requested, and SysHealthStatus is the three-state
 * result used by the status and network device data.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using ProtoBuf;

namespace PRIRORA.SystemHealthMonitor
{
	/// <summary>
	/// Members take the default values 0 to 28 in declaration order, so inserting or reordering
	/// names changes the number behind existing names.
	/// </summary>
	public enum SysHealthInfoType
	{
		MainFppPsuAStatus, 
		MainFppPsuBStatus,
		MainDspMainPsu,
		MainDspBackupPsu,
		BackupDspMainPsu,
		BackupDspBackupPsu,
		MainFppCpuTemperature,
		MainFppStorageUsage,
		DanteNicPrimary,
		DanteNicSecondary,
		ConnectivityNic,
		OcpNicPrimary,
		OcpNicSecondary,
		StudioIntegrationNic,
		NetworkIOStatus,
		MeterBridgeCpuTemperature,
		MeterBridgeStorageUsage,
		Member1CpuTemperature,
		Member1StorageUsage,
		Member1MeterBridgeCpuTemperature,
		Member1MeterBridgeStorageUsage,
		Member2CpuTemperature,
		Member2StorageUsage,
		Member2MeterBridgeCpuTemperature,
		Member2MeterBridgeStorageUsage,
		Remote1CpuTemperature,
		Remote1StorageUsage,
		Remote2CpuTemperature,
		Remote2StorageUsage
	}

	public enum SysHealthStatus
	{
		/// <summary>
		/// Numbering starts at 1, so Good is 2, Bad is 3, and the zero value has no name. A field
		/// of this type left at its default holds 0, not Unknown, so the parameterless constructors
		/// below set Unknown explicitly.
		/// </summary>
		Unknown = 1,
		Good,
		Bad
	}

	/// <summary>
	/// Each ProtoInclude number identifies a subclass in serialized data. Changing or reusing one
	/// breaks reading data written with the old mapping, and a new subclass needs a fresh number.
	/// </summary>
	[ProtoContract]
	[ProtoInclude(1, typeof(SysHealthFloatData))]
	[ProtoInclude(2, typeof(SysHealthFloatArrayData))]
	[ProtoInclude(3, typeof(SysHealthIntData))]
	[ProtoInclude(4, typeof(SysHealthStringData))]
	[ProtoInclude(5, typeof(SysHealthErrorData))]
	[ProtoInclude(6, typeof(SysHealthNetworkIoDevicesData))]
	[ProtoInclude(7, typeof(SysHealthStatusData))]
	public abstract class SysHealthDataType
	{ protected SysHealthDataType() { } }

	[ProtoContract]
	public class SysHealthFloatData : SysHealthDataType
	{
		private float floatValue;

		public SysHealthFloatData()
		{
			FloatValue = 0.0f;
		}

		public SysHealthFloatData(float intValue)
		{
			FloatValue = intValue;
		}

		/// <summary>
		///  Value stored in SysHealthFloatData.
		/// </summary>
		[ProtoMember(1)]
        public float FloatValue { 
			get => floatValue; 
			// The setter is private, but protobuf-net can still assign it during deserialization;
			// other code sets the value only through a constructor.
			private set => floatValue = value; 
		}

		/// <summary>
		/// Describes the stored value
		/// </summary>
		/// <returns> Short text description </returns>
		public override string ToString()
		{
			return $"PriroraFloatData was {FloatValue}";
		}
	}

	[ProtoContract]
	public class SysHealthFloatArrayData : SysHealthDataType
	{
		/// <summary>
		/// The serializer reads and writes this private field directly; otherwise only the
		/// constructors assign it.
		/// </summary>
		[ProtoMember(1)]
		private float[] floatArray;

		public SysHealthFloatArrayData()
		{
			// Starting from an empty array keeps ReadonlyFloatArray and ToString from wrapping a
			// null array when this constructor is used.
			floatArray = Array.Empty<float>();
		}

		public SysHealthFloatArrayData(float[] floatArray)
		{
			// The caller's array is stored without copying, so later changes to it show through
			// ReadonlyFloatArray.
			this.floatArray = floatArray;
		}

		/// <summary>
		/// Values stored in SysHealthFloatArrayData.
		/// </summary>
		public ReadOnlyCollection<float> ReadonlyFloatArray
		{
			// A new ReadOnlyCollection wrapper is built on each read; it is a view over
			// floatArray, not a copy.
			get { return new ReadOnlyCollection<float>(floatArray); }
		}

		/// <summary>
		/// Describes the stored values
		/// </summary>
		/// <returns> Short text description </returns>
		public override string ToString()
		{
            return $"PriroraFloatArrayData has {ReadonlyFloatArray.Count} entries";
		}
	}

	[ProtoContract]
	public class SysHealthIntData : SysHealthDataType
	{
		private int intValue;

		public SysHealthIntData()
		{
			IntValue = 0;
		}

		public SysHealthIntData(int intValue)
		{
			IntValue = intValue;
		}

		/// <summary>
		///  Value stored in SysHealthIntData.
		/// </summary>
		[ProtoMember(1)]
        public int IntValue { 
			get => intValue; 
			private set => intValue = value; 
		}

		/// <summary>
		/// Describes the stored value
		/// </summary>
		/// <returns> Short text description </returns>
		public override string ToString()
		{
			return $"PriroraIntData was {IntValue}";
		}
	}

	[ProtoContract]
	public class SysHealthStringData : SysHealthDataType
	{
		private string stringValue;

		public SysHealthStringData()
		{
			StringValue = string.Empty;
		}

		public SysHealthStringData(string stringValue)
		{
			StringValue = stringValue;
		}

		/// <summary>
		///  Value stored in SysHealthStringData.
		/// </summary>
		[ProtoMember(1)]
        public string StringValue { 
			get => stringValue; 
			private set => stringValue = value; 
		}

		/// <summary>
		/// Describes the stored value
		/// </summary>
		/// <returns> Short text description </returns>
		public override string ToString()
		{
			return $"PriroraStringData was {StringValue}";
		}
	}

	[ProtoContract]
	public class SysHealthErrorData : SysHealthDataType
	{
		private string errorString;

		public SysHealthErrorData()
		{
			ErrorString = string.Empty;
		}

		public SysHealthErrorData(string errorMessage)
		{
			ErrorString = errorMessage;
		}

		/// <summary>
		///  Error message stored in SysHealthErrorData.
		/// </summary>
		[ProtoMember(1)]
        public string ErrorString
		{
			get => errorString;
			private set => errorString = value;
		}

		/// <summary>
		/// Describes the stored error
		/// </summary>
		/// <returns> Short text description </returns>
		public override string ToString()
		{
			return $"SysHealthErrorData: {ErrorString}";
		}
	}

	[ProtoContract]
	public class SysHealthNetworkIoDevice
	{
		private int index;
		private string deviceName;
		private SysHealthStatus psuStatusA;
		private SysHealthStatus psuStatusB;
		private SysHealthStatus networkStatusA;
		private SysHealthStatus networkStatusB;

		public SysHealthNetworkIoDevice()
		{
			Index = 0;
			DeviceName = string.Empty;
			PsuStatusA = SysHealthStatus.Unknown;
			PsuStatusB = SysHealthStatus.Unknown;
			NetworkStatusA = SysHealthStatus.Unknown;
			NetworkStatusB = SysHealthStatus.Unknown;
		}

		public SysHealthNetworkIoDevice(int index, string deviceName, SysHealthStatus psuStatusA, SysHealthStatus psuStatusB, SysHealthStatus networkStatusA, SysHealthStatus networkStatusB)
		{
			Index = index;
			DeviceName = deviceName;
			PsuStatusA = psuStatusA;
			PsuStatusB = psuStatusB;
			NetworkStatusA = networkStatusA;
			NetworkStatusB = networkStatusB;
		}

		/// <summary>
		/// Shared default device with index 0, an empty name and every status Unknown; the private
		/// setters keep code outside the class from changing it.
		/// </summary>
		public static readonly SysHealthNetworkIoDevice Empty = new SysHealthNetworkIoDevice();

		/// <summary>
		///  Value stored in index.
		/// </summary>
		[ProtoMember(1)]
        public int Index { 
			get => index; 
			private set => index = value; 
		}

		/// <summary>
		///  Value stored in deviceName.
		/// </summary>
		[ProtoMember(2)]
        public string DeviceName { 
			get => deviceName; 
			private set => deviceName = value; 
		}

		/// <summary>
		///  Value stored in PsuStatusA.
		/// </summary>
		[ProtoMember(3)]
        public SysHealthStatus PsuStatusA { 
			get => psuStatusA; 
			private set => psuStatusA = value; 
		}

		/// <summary>
		///  Value stored in PsuStatusB.
		/// </summary>
		[ProtoMember(4)]
        public SysHealthStatus PsuStatusB { 
			get => psuStatusB; 
			private set => psuStatusB = value; 
		}

		/// <summary>
		///  Value stored in networkStatusA.
		/// </summary>
		[ProtoMember(5)]
        public SysHealthStatus NetworkStatusA { 
			get => networkStatusA; 
			private set => networkStatusA = value; 
		}

		/// <summary>
		///  Value stored in NetworkStatusB.
		/// </summary>
		[ProtoMember(6)]
        public SysHealthStatus NetworkStatusB { 
			get => networkStatusB; 
			private set => networkStatusB = value; 
		}
	}

	[ProtoContract]
	public class SysHealthNetworkIoDevicesData : SysHealthDataType
	{
		[ProtoMember(1)]
		private SysHealthNetworkIoDevice[] devicesArray;

		public SysHealthNetworkIoDevicesData()
		{
			devicesArray = Array.Empty<SysHealthNetworkIoDevice>();
		}

		public SysHealthNetworkIoDevicesData(SysHealthNetworkIoDevice[] devicesArray)
		{
			this.devicesArray = devicesArray;
		}

		/// <summary>
		/// Value stored in Network Io Devices Array.
		/// </summary>
		public ReadOnlyCollection<SysHealthNetworkIoDevice> ReadonlyNetworkIoDevicesArray
		{
			get { return new ReadOnlyCollection<SysHealthNetworkIoDevice>(devicesArray); }
		}

		public override string ToString()
		{
			var b = new StringBuilder();

			var readonlyNetworkIoDevicesArray = ReadonlyNetworkIoDevicesArray;
			var count = readonlyNetworkIoDevicesArray.Count;
			b.AppendLine($"SysHealthNetworkIoDevicesData has {count} entries");

			// The count check is needed because Max throws on an empty sequence.
			if (count > 0)
			{
				var deviceNameColumnHeading = nameof(SysHealthNetworkIoDevice.DeviceName);
				var maxLength = deviceNameColumnHeading.Length;
				// The name column is as wide as the longer of the heading and the longest device
				// name. With the heading DeviceName (10 characters) and a longest name of 14, both
				// the heading and the rows pad to 14.
				maxLength = Math.Max(maxLength, readonlyNetworkIoDevicesArray.Max(x => x.DeviceName.Length));

				deviceNameColumnHeading = deviceNameColumnHeading.PadRight(maxLength);

				b.AppendLine($"|Index|{deviceNameColumnHeading}|PsuStatusA|PsuStatusB|NetworkStatusA|NetworkStatusB|");

				foreach (var networkIoDevice in readonlyNetworkIoDevicesArray)
				{
					// Field widths 5, 10 and 14 match the lengths of the Index, PsuStatusA and
					// NetworkStatusA headings, so the values line up right-aligned under them.
					b.AppendLine($"|{networkIoDevice.Index,5}|{networkIoDevice.DeviceName.PadRight(maxLength)}|{networkIoDevice.PsuStatusA,10}|{networkIoDevice.PsuStatusB,10}|{networkIoDevice.NetworkStatusA,14}|{networkIoDevice.NetworkStatusB,14}|");
				}
			}
            return b.ToString();
		}
	}

	[ProtoContract]
	public class SysHealthStatusData : SysHealthDataType
	{
		private SysHealthStatus status;

		public SysHealthStatusData()
		{
			Status = SysHealthStatus.Unknown;
		}

		public SysHealthStatusData(SysHealthStatus statusValue)
		{
			Status = statusValue;
		}

		/// <summary>
		/// Shared instances for the three statuses; their setter is private, so code outside the
		/// class cannot alter them.
		/// </summary>
		public static readonly SysHealthStatusData Unknown = new SysHealthStatusData(SysHealthStatus.Unknown);
		public static readonly SysHealthStatusData Good = new SysHealthStatusData(SysHealthStatus.Good);
		public static readonly SysHealthStatusData Bad = new SysHealthStatusData(SysHealthStatus.Bad);

		[ProtoMember(1)]
        public SysHealthStatus Status { 
			get => status; 
			private set => status = value; 
		}

		public override string ToString()
		{
			return $"SysHealthStatusData was {Status}";
		}
	}
}
