using ProtoBuf;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Collections;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;


namespace PRIRORA.NetworkTypes.IODevice
{
	/// <summary>
	/// A 'DataContract' base class for describing the settings of devices.
	/// Classifications (and channel counts) should not change; all other properties are mutable.
	/// </summary>
	[DataContract, ProtoContract]
	[KnownType("GetKnownTypes")]
	[ProtoInclude(100, typeof(GenericMadiDeviceSettings))]
	[ProtoInclude(101, typeof(LiveRecorderSettings))]
	[ProtoInclude(102, typeof(StageBoxSettingsBase))]
	[ProtoInclude(103, typeof(InternalIOSettings))]
	public class DeviceSettings : IEquatable<DeviceSettings>
	{
		[ProtoMember(1), DataMember]
		private Classification m_classification;

		[ProtoMember(2), DataMember]
		private string m_name;

		public DeviceSettings()
		{ }

		/// <summary>
		/// Copy constructor for the base fields only; derived classes must copy their own fields,
		/// as LiveRecorderSettings does.
		/// </summary>
		public DeviceSettings(DeviceSettings other)
		{ 
			Classification = other.Classification;
			Name = other.Name;
			Id = other.Id;
			Index = other.Index;
			IsOnline = other.IsOnline;
			WasAutodetected = other.WasAutodetected;
			HostHasTx = other.HostHasTx;
			HostHasRx = other.HostHasRx;
		}

		/// <summary>
		/// Seeded with the built-in subclasses; AddKnownTypes lets other assemblies register more
		/// for the data contract serialiser.
		/// </summary>
		private static readonly HashSet<Type> s_knownTypes = new HashSet<Type>
		{
			typeof(GenericMadiDeviceSettings), typeof(LiveRecorderSettings), typeof(StageBoxSettingsBase),
			typeof(D3232Settings), typeof(Ml3232Settings), typeof(MlI32Settings), typeof(MlO32Settings),
			typeof(InternalIOSettings)
		};

		public static readonly string DefaultNameToken = string.Empty;

		/// <summary>
		/// Adds known types to the collection used by the data contract serializer / deserializer
		/// </summary>
		/// <param name="types"></param>
		public static void AddKnownTypes(params Type[] types)
		{
			lock (s_knownTypes)
				s_knownTypes.AddRange(types);
		}

		/// <summary>
		/// Returns a copy of the set taken under the lock, so later enumeration does not touch
		/// the live set.
		/// </summary>
		public static IEnumerable<Type> GetKnownTypes()
		{
			lock (s_knownTypes)
				return new List<Type>(s_knownTypes);
		}

		/// <summary>
		/// Classification of device. Classifications (and channel counts) should not change;
		/// all other properties are mutable.
		/// </summary>
		public Classification Classification
		{
			get { return m_classification; }
			set { m_classification = value; }
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		[DataMember, ProtoMember(3)]
		public string Id { get; set; }

		[DataMember, ProtoMember(4)]
		public int? Index { get; set; }

		[ProtoMember(5), DataMember]
		public bool? IsOnline { get; set; }

		[DataMember, ProtoMember(6)]
		public bool? WasAutodetected { get; set; }

		[DataMember, ProtoMember(7)]
		public bool? HostHasTx { get; set; }

		[ProtoMember(8), DataMember]
		public bool? HostHasRx { get; set; }

		public virtual bool Equals(DeviceSettings other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
				return true;

			// A null Classification matches only another null Classification, so the comparison
			// is symmetric.
			if (Classification != null)
			{
				if (other.Classification != null)
				{
					if (!Classification.Equals(other.Classification))
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			else if (other.Classification != null)
			{
				return false;
			}

			// Nullable fields compare with lifted ==, so two nulls count as equal and null differs
			// from any value.
			if (string.Equals(Name, other.Name, StringComparison.Ordinal) &&
				string.Equals(Id, other.Id, StringComparison.Ordinal) &&
				Index == other.Index &&
				IsOnline == other.IsOnline &&
				WasAutodetected == other.WasAutodetected &&
				HostHasTx == other.HostHasTx &&
				HostHasRx == other.HostHasRx)
			{
				return true;
			}

			return false;
		}

		// Classes that define equality should always also implement GetHashCode in order 
		// to function correctly when used in hashtables or related situations.
		public override int GetHashCode()
		{
			// Null Classification, Name or Id hash to zero, matching Equals, which accepts nulls.
			var hasClassification = Classification != null ? Classification.GetHashCode() : 0;
			var hasName = Name != null ? Name.GetHashCode() : 0;
			var hasId = Id != null ? Id.GetHashCode() : 0;
			var hasIndex = Index.GetHashCode();
			var hasIsOnline = IsOnline.GetHashCode();
			var wasAutoDetected = WasAutodetected.GetHashCode();
			var hostTx = HostHasTx.GetHashCode();
			var hostRx = HostHasRx.GetHashCode();

			return hasClassification ^ hasName ^ hasId ^ hasIndex ^ hasIsOnline ^ wasAutoDetected ^ hostTx ^ hostRx;
		}

		public override bool Equals(object obj)
		{
			var other = obj as DeviceSettings;
			if (other == null)
			{
				return false;
			}

			return Equals(other);
		}

		public override string ToString()
		{
			var sb = new StringBuilder();

			// Null fields are left out of the text, so unset values do not show up as empty
			// brackets.
			if (Classification != null)
				sb.Append(Classification).Append(" ");
			else
				sb.Append("Unspecified classification ");

			if (Name != null)
				sb.Append("[Name: ").Append(Name).Append("]");

			if (Id != null)
				sb.Append("[ID: ").Append(Id).Append("]");

			if (Index != null)
				sb.Append("[Index: ").Append(Index).Append("]");

			if (IsOnline != null)
				sb.Append("[Online: ").Append(IsOnline).Append("]");

			if (WasAutodetected != null)
				sb.Append("[Auto-detected: ").Append(WasAutodetected).Append("]");

			if (HostHasTx != null)
				sb.Append("[TX: ").Append(HostHasTx).Append("]");

			if (HostHasRx != null)
				sb.Append("[RX: ").Append(HostHasRx).Append("]");

			return sb.ToString();
		}
	}
}
