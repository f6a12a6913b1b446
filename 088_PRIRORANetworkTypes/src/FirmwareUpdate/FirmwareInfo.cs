/*
 * Holds one firmware record: its type, version, whether it can be updated, whether an update
 * should be performed, and the version on offer. The record can be serialized by both the
 * DataContract serializer and protobuf-net. ProtoInclude tags 101 and 102 and the two KnownType
 * attributes let a MainCardFirmware or SubCardInfo travel through a field typed as FirmwareInfo
 * and come back as the derived type. Type, updatable flag and version numbers are set only by
 * constructors or serializers. PerformUpdate and AvailableVersion stay writable afterwards.
 */
using ProtoBuf;
using System;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.FirmwareUpdate
{
    [DataContract]
    [ProtoContract]
    [ProtoInclude(101, typeof(MainCardFirmware))]
    [ProtoInclude(102, typeof(SubCardInfo))]
    [KnownType(typeof(MainCardFirmware))]
    [KnownType(typeof(SubCardInfo))]
    public class FirmwareInfo
    {
        /// <summary>
        /// Sets all six values from its arguments; PerformUpdate defaults to false and
        /// AvailableVersion to "Unknown".
        /// </summary>
        public FirmwareInfo(FirmwareType firmwareType, bool updatable, ushort majorVersion, ushort minorVersion,
            bool performUpdate = false, string availableVersion = "Unknown")
        {
            FirmwareType = firmwareType;
            Updatable = updatable;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
            PerformUpdate = performUpdate;
            AvailableVersion = availableVersion;
        }

        /// <summary>
        /// Copy constructor that the derived card types chain to; it copies field by field, so both
        /// objects refer to the same AvailableVersion string.
        /// </summary>
        public FirmwareInfo(FirmwareInfo firmware)
        {
            if (firmware == null)
                throw new ArgumentNullException(nameof(firmware));

            this.FirmwareType = firmware.FirmwareType;
            this.Updatable = firmware.Updatable;
            this.MajorVersion = firmware.MajorVersion;
            this.MinorVersion = firmware.MinorVersion;
            this.PerformUpdate = firmware.PerformUpdate;
            this.AvailableVersion = firmware.AvailableVersion;
        }

        /// <summary>
        /// Parameterless constructor for serializers; it leaves FirmwareType as NONE, both versions
        /// at zero and AvailableVersion null.
        /// </summary>
        public FirmwareInfo()
        {
        }

        /// <summary>
        /// The properties below with private setters can be set only in constructors and by serializers.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public FirmwareType FirmwareType { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public bool Updatable { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public ushort MajorVersion { get; private set; }

        [DataMember]
        [ProtoMember(4)]
        public ushort MinorVersion { get; private set; }

        [DataMember]
        [ProtoMember(5)]
        public bool PerformUpdate { get; set; }

        [DataMember]
        [ProtoMember(6)]
        public string AvailableVersion { get; set; }

        /// <summary>
        /// Only updatable firmware shows the offered version; for example, an updatable A206 at 2.5
        /// built with the defaults prints "firmware type: A206 version 2.5 (available update
        /// version: Unknown)".
        /// </summary>
        public override string ToString()
        {
            if (this.Updatable)
                return $"firmware type: {FirmwareType} version {this.MajorVersion}.{this.MinorVersion}" +
                       $" (available update version: {this.AvailableVersion})";
            return $"firmware type: {FirmwareType} version {this.MajorVersion}.{this.MinorVersion}";
        }
    }
}
