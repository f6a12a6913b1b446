/*
 * Root of a meter bridge configuration: the bays, a major and minor version, and an optional table
 * remapping screens to bays. After loading, UpdateForCurrentVersion upgrades data older than
 * CurrentMajorVersion by turning each bay's MeterSlots into Slots, then stamps the current
 * version. TryGetRemappedBay resolves a 0-based screen index through a remap table to a bay and
 * rewrites that bay's Id. Clone copies both arrays but not the BayConfig objects inside them.
 */
#region

using ProtoBuf;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{
    [Obfuscation(Exclude = true, Feature = "renaming")]
    [DataContract]
    [ProtoContract]
    public class MeterBridgeConfiguration : FileSerializableObject<MeterBridgeConfiguration>, IXmlDeserializationCallback, ICloneable
    {

        public const int CurrentMajorVersion = 1;
        public const int CurrentMinorVersion = 0;

        /// <summary>
        /// The version fields and ScreenRemappingIndeces carry no DataMember, so DataContract
        /// serialization skips them. ScreenRemappingIndeces has no ProtoMember either, so only XML
        /// keeps it.
        /// </summary>
        [ProtoMember(2)]
        [XmlElement]
        public int MajorVersion { get; set; }

        [ProtoMember(3)]
        [XmlElement]
        public int MinorVersion { get; set; }

        [XmlElement]
        public int[] ScreenRemappingIndeces { get; set; }


        [DataMember]
        [ProtoMember(1)]
        public BayConfig[] Bays { get; set; }


        /// <summary>
        /// This leaves MajorVersion at 0, so UpdateForCurrentVersion treats an object built this
        /// way, and never given a version, as older than version 1.
        /// </summary>
        public MeterBridgeConfiguration()
        {
            Bays = new BayConfig[]{};
        }

        public MeterBridgeConfiguration(BayConfig[] bays, int[] screenRemappingIndices = null)
        {
            Bays = bays;
            MajorVersion = CurrentMajorVersion;
            MinorVersion = CurrentMinorVersion;
            ScreenRemappingIndeces = screenRemappingIndices;
        }


        public void OnXmlDeserialization(object serializer)
        {
        }

        public BayConfig TryGetRemappedBay(int index, int[] screenRemappingIndices)
        {
            var requiredCount = screenRemappingIndices?.Length;
            // A null table gives a null count, which never equals Bays.Length, so no table means a
            // null result. The table must hold exactly one entry per bay.
            if (Bays.Length != requiredCount)
            {
                return null;
            }
            // look up index+1 (as config ids are 1-based)
            // search for its position in screenRemappingIndices
            var redirectedIndex = Array.IndexOf(screenRemappingIndices, index + 1);
            // Example: with three bays and table {2, 3, 1}, index 0 looks for 1 and finds it at
            // position 2, so it returns Bays[2] with Id set to 1. An index whose id is absent from
            // the table gives null.
            if (redirectedIndex < 0)
            {
                return null;
            }
            // get the bay that that redirected index is pointing to
            var remappedBay = Bays[redirectedIndex];
            // override the Id of the remapped bay to be the original index (which is 1-based in config)
            remappedBay.Id = index + 1;
            // The returned bay is the instance stored in Bays, so its new Id stays in this
            // configuration and in any clone that shares it.
            return remappedBay;
        }


        public void UpdateForCurrentVersion()
        {
            if (MajorVersion < CurrentMajorVersion)
            {
                Bays.ForEach(bay =>
                {
                    if (bay.MeterSlots != null)
                    {
                        // Converted entries replace whatever Slots held before; a bay whose
                        // MeterSlots is already null keeps its Slots untouched.
                        bay.Slots = bay.MeterSlots.Select(ConvertToSlotConfig).ToArray();
                        bay.MeterSlots = null;
                    }
                });
            }

            MajorVersion = CurrentMajorVersion;
            MinorVersion = CurrentMinorVersion;
        }

        private static SlotConfig ConvertToSlotConfig(MeterSlotConfig msc)
        {
            // A null entry in MeterSlots stays null at the same position in the new Slots array;
            // every other entry becomes a PathMeterSlotConfig with the same position, spans and
            // source.
            if (msc == null)
            {
                return null;
            }

            return new PathMeterSlotConfig(
                msc.Row,
                msc.Column,
                msc.RowSpan,
                msc.ColumnSpan,
                msc.SourceRegularity,
                msc.SourceRegular);
        }

        public MeterBridgeConfiguration GetCopy()
        {
            return (MeterBridgeConfiguration) Clone();
        }

        public object Clone()
        {
            // Bays and ScreenRemappingIndeces become new arrays, but each BayConfig is shared with
            // the original. A change to a bay through the copy, including TryGetRemappedBay's Id
            // rewrite, shows in both.
            return new MeterBridgeConfiguration()
            {
                MajorVersion = MajorVersion,
                MinorVersion = MinorVersion,
                ScreenRemappingIndeces = ScreenRemappingIndeces?.ToArray(),
                Bays = Bays?.ToArray()
            };
        }
    }
}
