/*
 * Lists the features that access control can gate, each with a fixed integer value and a fixed XML
 * name. XmlSerializer reads and writes the XmlEnum name, not the member name. Renaming a member
 * leaves stored XML unchanged, but changing a Name string stops existing XML from being read.
 * Values run from 0 to 29 with no gaps.
 */
using System.Xml.Serialization;

namespace PRIRORA.NetworkTypes.AccessControlArgs
{
    public enum AccessControlledFeature
    {
        [XmlEnum(Name = "TemplateManagerMode")] TemplateManagerMode = 0,
        [XmlEnum(Name = "RoutingPhysicalView")] RoutingPhysicalView = 1,
        [XmlEnum(Name = "RoutingAccess")] RoutingAccess = 2,
        [XmlEnum(Name = "SystemTime")] SystemTime = 3,
        [XmlEnum(Name = "OptionsNetworkIpSetup")] OptionsNetworkIpSetup = 4,
        [XmlEnum(Name = "RemoteWithoutDiscoverySettings")] RemoteWithoutDiscoverySettings = 5,
        [XmlEnum(Name = "ConsoleConfiguration")] ConsoleConfiguration = 6,
        [XmlEnum(Name = "IoManagement")] IoManagement = 7,
        [XmlEnum(Name = "ConfigLoadExport")] ConfigLoadExport = 8,
        [XmlEnum(Name = "OptionsPa")] OptionsPa = 9,
        [XmlEnum(Name = "ServicePages")] ServicePages = 10,
        [XmlEnum(Name = "EventManager")] EventManager = 11,
        [XmlEnum(Name = "MeterBridgeConfig")] MeterBridgeConfig = 12,
        [XmlEnum(Name = "MonitorSetup")] MonitorSetup = 13,
        [XmlEnum(Name = "LoadWithoutExternalRoutes")] LoadWithoutExternalRoutes = 14,
        /// <summary>
        /// The XML name differs from the member name here, so serialized data carries
        /// LoadRecallableRouting for PatchRouting.
        /// </summary>
        [XmlEnum(Name = "LoadRecallableRouting")] PatchRouting = 15,
        [XmlEnum(Name = "OptionsDormantSurfaceModeConfig")] OptionsDormantSurfaceModeConfig = 16,
        [XmlEnum(Name = "OptionsDanteDomainManagerConfig")] OptionsDanteDomainManagerConfig = 17,
        [XmlEnum(Name = "LoadWithOwnershipOverride")] LoadWithOwnershipOverride = 18,
        [XmlEnum(Name = "IoSetup")] IoSetup = 19,
        [XmlEnum(Name = "PowerOff")] PowerOff = 20,
        /// <summary>
        /// In the same way, OptionsIOCardConfig is read and written as OptionsHcCardConfig in XML.
        /// </summary>
        [XmlEnum(Name = "OptionsHcCardConfig")] OptionsIOCardConfig = 21,
        [XmlEnum(Name = "SystemSampleRate")] SystemSampleRate = 22,
        [XmlEnum(Name = "SystemModelId")] SystemModelId = 23,

        /// <summary>
        /// New features continue the explicit numbering, so the next free value is 30.
        /// </summary>
        [XmlEnum(Name = "EventFileManager")] EventFileManager = 24,
        [XmlEnum(Name = "OptionsSurfaceControlModeConfig")] OptionsSurfaceControlModeConfig = 25,
        [XmlEnum(Name = "OptionsEngineOnlineConfig")] OptionsEngineOnlineConfig = 26,
        [XmlEnum(Name = "PresetsFileManagement")] PresetsFileManagement = 27,
        [XmlEnum(Name = "Showfiles")] Showfiles = 28,
        [XmlEnum(Name = "OptionsNdiConfig")] OptionsNdiConfig = 29
    }
}
