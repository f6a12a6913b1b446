/*
 * Serializable message types for I/O devices: NDI and SDP discovery records wrapped in
 * ValueEventArgs subclasses, a recorder host identity, the Redundancy state struct and a
 * DeviceSettings hierarchy. Protobuf picks a DeviceSettings subclass from the ProtoInclude tags.
 * The DataContract serializer instead gets its subtype list from GetKnownTypes, which other code
 * can extend through AddKnownTypes. PortConfiguration groups one port's Redundancy with its device
 * settings and is marked only for the DataContract serializer. RecorderHostId, Redundancy,
 * DeviceSettings and PortConfiguration define value equality, while PhysicalAddressEventArgs and
 * PhysicalPortModeEventArgs carry no serializer attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.IODevice
{
    /// <summary>
    /// Description of one discovered NDI source as exchanged between components; all properties have
    /// private setters, used only by the constructor and the serializers.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class NdiDeviceInformation
    {
        /// <summary>
        /// Stores the four values as given with no checks, so a null name or address is kept as
        /// null rather than the empty-string default.
        /// </summary>
        public NdiDeviceInformation(string name, string ipAddress, uint numStreams, bool isOnline)
        {
            this.Name = name;
            this.IpAddress = ipAddress;
            this.NumStreams = numStreams;
            this.IsOnline = isOnline;
        }

        /// <summary>
        /// Leaves the defaults in place: empty name and address, zero streams and offline.
        /// </summary>
        public NdiDeviceInformation()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public string Name { get; private set; } = string.Empty;

        [DataMember]
        [ProtoMember(2)]
        public string IpAddress { get; private set; } = string.Empty;

        [DataMember]
        [ProtoMember(3)]
        public uint NumStreams { get; private set; }

        [DataMember]
        [ProtoMember(4)]
        public bool IsOnline { get; private set; }
    }

    /// <summary>
    /// Event args carrying discovered NDI devices as a dictionary keyed by string.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class NdiDeviceListEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Shared instance built by the parameterless constructor, so its NdiDevices is null.
        /// </summary>
        public static readonly NdiDeviceListEventArgs Empty = new NdiDeviceListEventArgs();

        public override bool CanBeConsideredImmutable => false;

        [DataMember]
        [ProtoMember(1)]
        public Dictionary<string, NdiDeviceInformation> NdiDevices { get; set; }

        public NdiDeviceListEventArgs()
        {
        }

        /// <summary>
        /// Keeps the caller's dictionary itself, so later changes to it show through these args.
        /// </summary>
        public NdiDeviceListEventArgs(Dictionary<string, NdiDeviceInformation> ndiDevices)
        {
            NdiDevices = ndiDevices;
        }
    }

    /// <summary>
    /// Session details of one SDP source; every property has a private setter and is filled by the
    /// constructors or the serializers.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class SdpDeviceInformation
    {
        public SdpDeviceInformation(string name, string sessionInformation, string sessionAddress, string sessionId,
            ushort sessionNumChannels, uint sessionSampleRate, string sessionClockDomain,
            string primaryDestinationAddress, string secondaryDestinationAddress)
        {
            this.Name = name;
            this.SessionInformation = sessionInformation;
            this.SessionAddress = sessionAddress;
            this.SessionId = sessionId;
            this.SessionNumChannels = sessionNumChannels;
            this.SessionSampleRate = sessionSampleRate;
            this.SessionClockDomain = sessionClockDomain;
            this.PrimaryDestinationAddress = primaryDestinationAddress;
            this.SecondaryDestinationAddress = secondaryDestinationAddress;
        }

        /// <summary>
        /// Sets only the name; the other strings stay empty, and the channel count and sample rate
        /// stay zero.
        /// </summary>
        public SdpDeviceInformation(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Private constructor kept for the serializers, which fill the properties through their
        /// private setters.
        /// </summary>
        private SdpDeviceInformation()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public string Name { get; private set; } = string.Empty;

        [DataMember]
        [ProtoMember(2)]
        public string SessionInformation { get; private set; } = string.Empty;

        [DataMember]
        [ProtoMember(3)]
        public string SessionAddress { get; private set; } = string.Empty;

        [DataMember]
        [ProtoMember(4)]
        public string SessionId { get; private set; } = string.Empty;

        [DataMember]
        [ProtoMember(5)]
        public ushort SessionNumChannels { get; private set; }

        [DataMember]
        [ProtoMember(6)]
        public uint SessionSampleRate { get; private set; }

        [DataMember]
        [ProtoMember(7)]
        public string SessionClockDomain { get; private set; } = string.Empty;

        [DataMember]
        [ProtoMember(8)]
        public string PrimaryDestinationAddress { get; private set; } = string.Empty;

        [DataMember]
        [ProtoMember(9)]
        public string SecondaryDestinationAddress { get; private set; } = string.Empty;
    }

    /// <summary>
    /// Event args listing SDP devices as pairs of an int and the device information, kept in list
    /// order.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class SdpDeviceListValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Shared instance whose list is null, because the private constructor sets it that way.
        /// </summary>
        public static readonly SdpDeviceListValueEventArgs Empty = new SdpDeviceListValueEventArgs();

        public override bool CanBeConsideredImmutable => false;

        [DataMember]
        [ProtoMember(1)]
        public List<Tuple<int, SdpDeviceInformation>> SdpDeviceInformationValue { get; private set; }

        /// <summary>
        /// Keeps the given list by reference.
        /// </summary>
        public SdpDeviceListValueEventArgs(List<Tuple<int, SdpDeviceInformation>> sdpDeviceInformation)
        {
            this.SdpDeviceInformationValue = sdpDeviceInformation;
        }

        private SdpDeviceListValueEventArgs()
        {
            this.SdpDeviceInformationValue = null;
        }
    }

    /// <summary>
    /// Identity of a recorder host made of a regularity, a regular number and an index; it is
    /// marked only for protobuf and compared by value.
    /// </summary>
    [ProtoContract]
    public class RecorderHostId
    {
        /// <summary>
        /// Identity with NotSet regularity and both numbers zero; it compares equal to any other
        /// instance holding the same three values.
        /// </summary>
        public static readonly RecorderHostId None = new RecorderHostId(AssignerRegularity.NotSet, 0, 0);

        [ProtoMember(1)]
        public AssignerRegularity RecorderRegularity { get; }

        [ProtoMember(2)]
        public int RecorderRegular { get; }

        [ProtoMember(3)]
        public int RecorderIndex { get; }

        /// <summary>
        /// Parameterless constructor for the serializer, leaving all three values at their
        /// defaults.
        /// </summary>
        private RecorderHostId()
        {
        }

        public RecorderHostId(AssignerRegularity recorderRegularity, int recorderRegular, int recorderIndex)
        {
            RecorderRegularity = recorderRegularity;
            RecorderRegular = recorderRegular;
            RecorderIndex = recorderIndex;
        }

        public RecorderHostId(RecorderHostId other)
        {
            RecorderRegularity = other.RecorderRegularity;
            RecorderRegular = other.RecorderRegular;
            RecorderIndex = other.RecorderIndex;
        }

        /// <summary>
        /// Mixes the three values with the multiplier 397. For a regularity whose int value is 1,
        /// regular 2 and index 3: 397 ^ 2 = 399, 399 * 397 = 158403, and 158403 ^ 3 = 158400.
        /// </summary>
        public override int GetHashCode()
        {
            return ((int) RecorderRegularity * 397 ^ RecorderRegular) * 397 ^ RecorderIndex;
        }

        /// <summary>
        /// Two null references are equal, a null and a non-null are not, and otherwise Equals
        /// decides.
        /// </summary>
        public static bool operator ==(RecorderHostId lhs, RecorderHostId rhs)
        {
            if (ReferenceEquals(lhs, null))
                return ReferenceEquals(rhs, null);

            return lhs.Equals(rhs);
        }

        public static bool operator !=(RecorderHostId lhs, RecorderHostId rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RecorderHostId);
        }

        /// <summary>
        /// For a non-null argument, the overloaded != calls back into this method once with null,
        /// and that call returns false at its null test. A null argument therefore gives false.
        /// </summary>
        public bool Equals(RecorderHostId obj)
        {
            return obj != null && obj.RecorderRegularity == this.RecorderRegularity &&
                   obj.RecorderRegular == this.RecorderRegular && obj.RecorderIndex == this.RecorderIndex;
        }

        /// <summary>
        /// For None this gives "RecorderHostId RecorderRegularity NotSet, RecorderRegular 0,
        /// RecorderIndex 0".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} RecorderRegularity {1}, RecorderRegular {2}, RecorderIndex {3}",
                "RecorderHostId", this.RecorderRegularity, this.RecorderRegular, this.RecorderIndex);
        }
    }

    /// <summary>
    /// Redundancy state held as a value type, so each assignment copies all of its fields.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public struct Redundancy : ICloneable, IEquatable<Redundancy>
    {
        [DataMember]
        [ProtoMember(1)]
        public RedundancyScheme Scheme { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public bool IsEnabled { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public RedundancyRank Rank { get; set; }

        /// <summary>
        /// Private serialized view of RedundancyStatus as a bool. Reading converts through
        /// IsActive(), and writing replaces RedundancyStatus, so when members 4 and 5 are both
        /// read, the one applied last wins.
        /// </summary>
        [DataMember]
        [ProtoMember(4)]
        private bool IsActive { get => this.RedundancyStatus.IsActive(); set => this.RedundancyStatus = value.ToRedundancyStatus(); }

        [DataMember]
        [ProtoMember(5)]
        public RedundancyStatus RedundancyStatus { get; set; }

        [DataMember]
        [ProtoMember(6)]
        public bool IsReadOnly { get; set; }

        [DataMember]
        [ProtoMember(7)]
        public RedundantResourcesStatus ResourcesStatus { get; set; }

        /// <summary>
        /// Returns a boxed copy of this struct.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Compares the stored fields; IsActive is left out because it is derived from
        /// RedundancyStatus.
        /// </summary>
        public bool Equals(Redundancy other)
        {
            return this.Scheme == other.Scheme && this.IsEnabled == other.IsEnabled && this.Rank == other.Rank &&
                   this.RedundancyStatus == other.RedundancyStatus && this.IsReadOnly == other.IsReadOnly &&
                   this.ResourcesStatus == other.ResourcesStatus;
        }

        public override int GetHashCode()
        {
            return this.Scheme.GetHashCode() ^ this.IsEnabled.GetHashCode() ^ this.Rank.GetHashCode() ^
                   this.RedundancyStatus.GetHashCode() ^ this.IsReadOnly.GetHashCode() ^
                   this.RedundancyStatus.GetHashCode();
        }

        /// <summary>
        /// Accepts only a boxed Redundancy; any other type, or null, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Redundancy && this.Equals((Redundancy) obj);
        }

        public static bool operator ==(Redundancy left, Redundancy right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Redundancy left, Redundancy right)
        {
            return !(left == right);
        }

        /// <summary>
        /// A disabled value prints only "Redundancy [disabled]". Otherwise the scheme, rank and
        /// status follow in brackets, and the resources status is added only when it is not Safe.
        /// </summary>
        public override string ToString()
        {
            if (!this.IsEnabled)
                return "Redundancy [disabled]";

            var builder = new System.Text.StringBuilder("Redundancy [enabled]")
                .Append($"[{this.Scheme}]")
                .Append($"[{this.Rank}]")
                .Append($"[{this.RedundancyStatus.ToString()}]");

            if (this.ResourcesStatus != RedundantResourcesStatus.Safe)
                builder.Append($"[{this.ResourcesStatus}]");

            return builder.ToString();
        }
    }

    /// <summary>
    /// Event args carrying one Redundancy value.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class RedundancyValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Serialized directly as a field; the parameterless constructor leaves it at the struct's
        /// default.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly Redundancy m_redundancy;

        public override bool CanBeConsideredImmutable => false;

        public RedundancyValueEventArgs(Redundancy redundancy) : base()
        {
            m_redundancy = redundancy;
        }

        public Redundancy Redundancy { get { return m_redundancy; } }

        public RedundancyValueEventArgs() : base()
        {
        }

        /// <summary>
        /// Appends the redundancy text to the base text, separated by one space.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + " " + this.Redundancy.ToString();
        }
    }

    /// <summary>
    /// Event args carrying one PortLock value, exposed as Status.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class PortLockValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly PortLock m_portLock;

        public PortLock Status { get { return m_portLock; } }

        public PortLockValueEventArgs(PortLock portLock)
            : base()
        {
            this.m_portLock = portLock;
        }

        /// <summary>
        /// Leaves m_portLock at its default value.
        /// </summary>
        public PortLockValueEventArgs()
            : base()
        {
        }
    }

    /// <summary>
    /// Carries a PhysicalAddress and has no serializer attributes.
    /// </summary>
    public class PhysicalAddressEventArgs : EventArgs
    {
        public PhysicalAddress PhysicalAddress { get; }

        public PhysicalAddressEventArgs(PhysicalAddress physicalAddress)
        {
            this.PhysicalAddress = physicalAddress;
        }
    }
    
    /// <summary>
    /// Port-mode event args that also name the port the mode belongs to.
    /// </summary>
    public class PhysicalPortModeEventArgs : EnumValueEventArgs<PhysicalPortMode>
    {
        public int PortNumber { get; }

        /// <summary>
        /// Takes only the EnumValue of mode and stores the port number alongside it.
        /// </summary>
        public PhysicalPortModeEventArgs(EnumValueEventArgs<PhysicalPortMode> mode, int portNumber)
            : base(mode.EnumValue)
        {
            this.PortNumber = portNumber;
        }
    }

    /// <summary>
    /// Root of the device settings hierarchy. Protobuf picks the subclass from the ProtoInclude
    /// tags 100–103, and StageBoxSettingsBase's own tags resolve the stage box types further. The
    /// DataContract serializer instead calls GetKnownTypes, as named in KnownType, for the types it
    /// may meet.
    /// </summary>
    [DataContract]
    [KnownType("GetKnownTypes")]
    [ProtoContract]
    [ProtoInclude(100, typeof(GenericMadiDeviceSettings))]
    [ProtoInclude(101, typeof(LiveRecorderSettings))]
    [ProtoInclude(102, typeof(StageBox.StageBoxSettingsBase))]
    [ProtoInclude(103, typeof(InternalIOSettings))]
    public class DeviceSettings : IEquatable<DeviceSettings>
    {
        public static readonly string DefaultNameToken = string.Empty;

        /// <summary>
        /// Classification and name are serialized through these private fields and exposed by the
        /// plain properties below.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private Classification m_classification;

        [DataMember]
        [ProtoMember(2)]
        private string m_name;

        /// <summary>
        /// Adds types to the DataContract list under the lock, and the set holds each type only
        /// once. Protobuf subtypes are not affected, since they come from the ProtoInclude
        /// attributes.
        /// </summary>
        public static void AddKnownTypes(params Type[] types)
        {
            lock (s_knownTypes)
                PRIRORA.UtilsLib.CollectionExtensions.AddRange<Type>(s_knownTypes, (IEnumerable<Type>) types);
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
        /// Starts with the seven concrete settings subclasses plus the abstract stage box base;
        /// every read and write of the set takes a lock on it.
        /// </summary>
        private static readonly HashSet<Type> s_knownTypes = new HashSet<Type>
        {
            typeof(GenericMadiDeviceSettings),
            typeof(LiveRecorderSettings),
            typeof(StageBox.StageBoxSettingsBase),
            typeof(StageBox.D3232Settings),
            typeof(StageBox.Ml3232Settings),
            typeof(StageBox.MlI32Settings),
            typeof(StageBox.MlO32Settings),
            typeof(InternalIOSettings)
        };

        public DeviceSettings()
        {
        }

        /// <summary>
        /// Copies all eight values; Classification is assigned as is, not cloned.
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

        [DataMember]
        [ProtoMember(3)]
        public string Id { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public int? Index { get; set; }

        [DataMember]
        [ProtoMember(5)]
        public bool? IsOnline { get; set; }

        [DataMember]
        [ProtoMember(6)]
        public bool? WasAutodetected { get; set; }

        [DataMember]
        [ProtoMember(7)]
        public bool? HostHasTx { get; set; }

        [DataMember]
        [ProtoMember(8)]
        public bool? HostHasRx { get; set; }

        /// <summary>
        /// A null Classification matches only another null Classification, so the comparison is
        /// symmetric. Names and IDs are compared ordinally.
        /// </summary>
        public virtual bool Equals(DeviceSettings other)
        {
            // The class defines no == operator, so this is a reference test.
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (Classification != null)
                if (other.Classification != null)
                {
                    if (!Classification.Equals(other.Classification))
                        return false;
                }
                else
                    return false;
            else if (other.Classification != null)
                return false;

            // Nullable values are equal when both are null or both hold the same value; a null and
            // a value differ.
            return string.Equals(this.Name, other.Name, StringComparison.Ordinal) &&
                   string.Equals(this.Id, other.Id, StringComparison.Ordinal) && this.Index == other.Index &&
                   this.IsOnline == other.IsOnline && this.WasAutodetected == other.WasAutodetected &&
                   this.HostHasTx == other.HostHasTx && this.HostHasRx == other.HostHasRx;
        }

        /// <summary>
        /// XORs the field hashes, using 0 for a null reference and for a nullable with no value.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.Classification?.GetHashCode() ?? 0) ^ (this.Name?.GetHashCode() ?? 0) ^ (this.Id?.GetHashCode() ?? 0) ^
                   this.Index.GetHashCode() ^
                   this.IsOnline.GetHashCode() ^ this.WasAutodetected.GetHashCode() ^ this.HostHasTx.GetHashCode() ^
                   this.HostHasRx.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceSettings);
        }

        /// <summary>
        /// Null values are left out. Example: a null Classification, name "A" and index 2 give
        /// "Unspecified classification [Name: A][Index: 2]".
        /// </summary>
        public override string ToString()
        {
            var result = new System.Text.StringBuilder();

            if (this.Classification != null)
                result.Append(this.Classification).Append(" ");
            else
                result.Append("Unspecified classification ");

            if (this.Name != null)
                result.Append("[Name: ").Append(Name).Append("]");

            if (this.Id != null)
                result.Append("[ID: ").Append(Id).Append("]");

            if (this.Index != null)
                result.Append("[Index: ").Append(Index).Append("]");

            if (this.IsOnline != null)
                result.Append("[Online: ").Append(IsOnline).Append("]");

            if (this.WasAutodetected != null)
                result.Append("[Auto-detected: ").Append(WasAutodetected).Append("]");

            if (this.HostHasTx != null)
                result.Append("[TX: ").Append(HostHasTx).Append("]");

            if (this.HostHasRx != null)
                result.Append("[RX: ").Append(HostHasRx).Append("]");

            return result.ToString();
        }
    }

    /// <summary>
    /// Settings for a generic MADI device; it adds nothing to the base fields but has its own
    /// protobuf tag and known-type entry.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class GenericMadiDeviceSettings : DeviceSettings
    {
    }

    /// <summary>
    /// Event args carrying an array of device settings; KnownType names the base type for the
    /// DataContract serializer.
    /// </summary>
    [DataContract]
    [KnownType(typeof(DeviceSettings))]
    [ProtoContract]
    public class DevicesSettingsValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly DeviceSettings[] m_devicesSettings;

        public override bool CanBeConsideredImmutable => false;

        /// <summary>
        /// Stores the array as passed: with no arguments it is empty, and a caller's array is kept,
        /// not copied.
        /// </summary>
        public DevicesSettingsValueEventArgs(params DeviceSettings[] allSettings)
        {
            this.m_devicesSettings = allSettings;
        }

        public DevicesSettingsValueEventArgs()
        {
            m_devicesSettings = Array.Empty<DeviceSettings>();
        }

        /// <summary>
        /// Exposes the stored array itself through a read-only interface.
        /// </summary>
        public IReadOnlyList<DeviceSettings> DevicesSettings => this.m_devicesSettings;

        /// <summary>
        /// Writes one line per device with AppendLine, so the text ends in a line break.
        /// </summary>
        public override string ToString()
        {
            if (this.m_devicesSettings.Length == 0)
                return "No device settings";
            var builder = new System.Text.StringBuilder();
            foreach (var entry in this.m_devicesSettings)
                builder.AppendLine(entry.ToString());
            return builder.ToString();
        }
    }

    /// <summary>
    /// One port's configuration: its index, its Redundancy and the settings of its devices. It is
    /// marked only for the DataContract serializer. The data member names IndexOnCard and Devices
    /// differ from the field names, so renaming the fields leaves the serialized form alone, while
    /// changing a Name value alters it.
    /// </summary>
    [DataContract]
    public class PortConfiguration : IEquatable<PortConfiguration>, IDeepCloneable
    {
        /// <summary>
        /// Set only by the constructor or by the serializer.
        /// </summary>
        [DataMember(Name = "IndexOnCard")]
        private readonly int m_indexInRange;

        [DataMember(Name = "Devices")]
        private DeviceSettings[] m_devicesSettings;

        [DataMember(Name = "SampleRate", IsRequired = false, EmitDefaultValue = false)]
        private int m_deprecatedSampleRate;

        [DataMember(Name = "PortLock", IsRequired = false, EmitDefaultValue = false)]
        private PortLock m_deprecatedPortLock;

        /// <summary>
        /// Order-sensitive comparison: two nulls are equal, one null is not, counts must match, and
        /// Zip pairs elements by position. Example: [A, B] against [B, A] gives false.
        /// </summary>
        private static bool CollectionsAreEqual<T>(ICollection<T> firstCollection, ICollection<T> secondCollection)
            where T : IEquatable<T>
        {
            if (firstCollection == null)
                return secondCollection == null;
            if (secondCollection == null)
                return false;
            if (firstCollection.Count != secondCollection.Count)
                return false;

            var pairs = firstCollection
                .Zip(secondCollection, (firstElement, secondElement) => new { firstElement, secondElement });

            if (pairs.Any(pair => !pair.firstElement.Equals(pair.secondElement)))
                return false;

            return true;
        }

        public PortConfiguration(int indexInRange)
        {
            m_indexInRange = indexInRange;
        }

        public int IndexInRange => this.m_indexInRange;

        [DataMember]
        public Redundancy Redundancy { get; set; }

        public DeviceSettings[] DevicesSettings
        {
            get => this.m_devicesSettings;
            set => this.m_devicesSettings = value;
        }

        /// <summary>
        /// Index, Redundancy and the device settings, in order, must all match; the null test is a
        /// reference check, since no == operator is defined.
        /// </summary>
        public bool Equals(PortConfiguration other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            if (!this.IndexInRange.Equals(other.IndexInRange) ||
                !this.Redundancy.Equals(other.Redundancy))
                return false;

            return CollectionsAreEqual(this.m_devicesSettings, other.DevicesSettings);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as PortConfiguration);
        }

        /// <summary>
        /// XORs in each device's hash, which ignores device order, so arrays that are equal in
        /// order also hash alike; a null array adds nothing.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = this.IndexInRange.GetHashCode() ^ this.Redundancy.GetHashCode();

            if (this.m_devicesSettings != null)
                foreach (var deviceSetting in this.m_devicesSettings)
                    hash ^= deviceSetting.GetHashCode();

            return hash;
        }

        /// <summary>
        /// The copy has the same index; Redundancy is a struct, so the assignment copies its value.
        /// </summary>
        public object DeepClone()
        {
            return new PortConfiguration(this.IndexInRange)
            {
                Redundancy = this.Redundancy,
                DevicesSettings = this.DevicesSettings
            };
        }
    }
}
