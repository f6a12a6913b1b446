/*
 * Describes one firmware item on a rack card: its type, whether it can be updated, its major and
 * minor version, whether an update should be performed and the version available. It is the base
 * of the main-card and sub-card firmware types, and the ProtoInclude and KnownType attributes let
 * both serialisers restore the derived type from a base reference. The copy constructor duplicates
 * every property of another instance, and both derived types build on it.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.Oracle.FirmwareUpdate.RackCardsInformation
{
    [DataContract, ProtoContract]
    [KnownType(typeof(MainCardFirmware))]
    [KnownType(typeof(SubCardInfo))]
    [ProtoInclude(101, typeof(MainCardFirmware))]
    [ProtoInclude(102, typeof(SubCardInfo))]
    public class FirmwareInfo
    {
        public FirmwareInfo(FirmwareType firmwareType, bool updatable, uint majorVersion, uint minorVersion, bool performUpdate = false, 
            string availableVersion = "Unknown")

        {
            FirmwareType = firmwareType;
            Updatable = updatable;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
            PerformUpdate = performUpdate;
            AvailableVersion = availableVersion;
        }

        public FirmwareInfo(FirmwareInfo firmware)
        {
            PriroraAssert.Assert(firmware != null);
            FirmwareType = firmware.FirmwareType;
            Updatable = firmware.Updatable;
            MajorVersion = firmware.MajorVersion;
            MinorVersion = firmware.MinorVersion;
            PerformUpdate = firmware.PerformUpdate;
            AvailableVersion = firmware.AvailableVersion;
        }

        // Required by protobuf-net
        public FirmwareInfo(){}
        
        [DataMember, ProtoMember(1)]
        public FirmwareType FirmwareType { get; private set; }

        [DataMember, ProtoMember(2)]
        public bool Updatable { get; private set; }

        [DataMember, ProtoMember(3)]
        public uint MajorVersion { get; private set; }

        [DataMember, ProtoMember(4)]
        public uint MinorVersion { get; private set; }

        [DataMember, ProtoMember(5)]
        public bool PerformUpdate { get; set; }

        [DataMember, ProtoMember(6)]
        public string AvailableVersion { get; set; }

        public override string ToString()
        {
            // A value of uint.MaxValue in either part is treated as a failed version read, and
            // both parts are then shown in hexadecimal, so a major of uint.MaxValue with minor 3
            // prints FFFFFFFF.3.
            if (MajorVersion == uint.MaxValue || MinorVersion == uint.MaxValue)
            {
                return $"firmware type: {FirmwareType.ToDescription()} version unknown (error in rack parsing version, returned value was: {MajorVersion:X}.{MinorVersion:X})";
            }
            else
            {
                // Only updatable firmware shows the available update version; otherwise the text
                // ends after major.minor, for example version 2.5.
                if (Updatable) return $"firmware type: {FirmwareType.ToDescription()} version {MajorVersion}.{MinorVersion} (available update version: {AvailableVersion})";
                else return $"firmware type: {FirmwareType.ToDescription()} version {MajorVersion}.{MinorVersion}";
            }
        }
    }
}
