using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;
namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{
    /// <summary>
    /// The root meter bridge layout. Bays is always protobuf tag 1, and the version numbers are
    /// tags 2 and 3.
    /// </summary>
    [DataContract, ProtoContract]
    public class MeterBridgeConfiguration : FileSerializableObject<MeterBridgeConfiguration>, IXmlDeserializationCallback, System.ICloneable
    {
        public const int CurrentMajorVersion = 1;
        public const int CurrentMinorVersion = 0;

        /// <summary>
        /// Starts with an empty array so Bays is never null before it is filled. The version stays
        /// 0, which UpdateForCurrentVersion treats as an older format.
        /// </summary>
        public MeterBridgeConfiguration()
        {
            Bays = System.Array.Empty<BayConfig>();
        }

        /// <summary>
        /// A configuration built in code is stamped with the current version. It then needs no
        /// update.
        /// </summary>
        public MeterBridgeConfiguration(BayConfig[] bays, int[] screenRemappingIndices = null)
        {
            Bays = bays;

            MajorVersion = CurrentMajorVersion;
            MinorVersion = CurrentMinorVersion;
            ScreenRemappingIndeces = screenRemappingIndices;
        }

        [XmlElement, ProtoMember(2)]
        public int MajorVersion { get; set; }

        [XmlElement, ProtoMember(3)]
        public int MinorVersion { get; set; }

        /// <summary>
        /// This has no protobuf tag, so the remapping only survives XML round trips.
        /// </summary>
        [XmlElement]
        public int[] ScreenRemappingIndeces { get; set; }

        [DataMember, ProtoMember(1)]
        public BayConfig[] Bays { get; set; }

        public void OnXmlDeserialization(object serializer)
        { }

        /// <summary>
        /// Both arrays must be the same length, otherwise the result is null. A one-based screen
        /// index is looked up in the remapping. For example, with remapping {2, 1} and index 0, the
        /// value 1 is found at position 1, so Bays[1] is returned. If the value is not found,
        /// the result is null.
        /// </summary>
        public BayConfig TryGetRemappedBay(int index, int[] screenRemappingIndices)
        {
            if (Bays.Length != screenRemappingIndices?.Length)
            {
                return null;
            }

            // The bay in the array is changed in place, so its Id stays set to the screen index
            // after this returns.
            var position = System.Array.IndexOf(screenRemappingIndices, index + 1);
            if (position < 0)
            {
                return null;
            }
            var remapped = Bays[position];
            // remapped slots need the index saved
            remapped.Id = index  + 1;
            return remapped;

        }


        /// <summary>
        /// Update from format of a prior config version to current version
        /// </summary>
        public void UpdateForCurrentVersion()
        {
            // updating from earlier version (missing version attributes)
            if (MajorVersion < 1)
            {
                // A version below 1 means the file predates the version fields. Those bays store
                // MeterSlotConfig entries, which are converted to SlotConfig and then cleared so
                // they are not converted twice.
                Bays.ForEach(bay =>
                {
                    if (bay.MeterSlots == null)
                    {
                        return;
                    }
                    bay.Slots = bay.MeterSlots.Select(ConvertToSlotConfig).ToArray();
                    bay.MeterSlots = null;
                });
            }

            // Runs even when no conversion was needed, so a saved file always carries the current
            // version.
            MajorVersion = CurrentMajorVersion;
            MinorVersion = CurrentMinorVersion;
        }

        // going forward we should use the PathMeterSlotConfig so don't need this kind of conversion any more
        private static SlotConfig ConvertToSlotConfig(MeterSlotConfig msc)
        {
            // Null entries stay null in the same positions, so slot positions are kept.
            if (msc == null)
            {
                return null;
            }
            return new PathMeterSlotConfig(msc.Row, msc.Column, msc.RowSpan, msc.ColumnSpan, msc.SourceRegularity, msc.SourceRegular);
        }

        public MeterBridgeConfiguration GetCopy()
        {
            return (MeterBridgeConfiguration)Clone();
        }

        /// <summary>
        /// Shallow copy. The arrays are new, but the BayConfig objects are shared with the source,
        /// so a change to a bay shows in both.
        /// </summary>
        public object Clone()
        {
            return new MeterBridgeConfiguration
            {
                MajorVersion = MajorVersion,
                MinorVersion = MinorVersion,
                ScreenRemappingIndeces = ScreenRemappingIndeces?.ToArray(),
                Bays = Bays?.ToArray(),
            };
        }
    }

}
