/*
 * Fixed TCP and UDP port numbers for the console's services, meter data streams, control and
 * discovery broadcasts, and MIDI. These are public const fields, so C# copies each value into
 * every assembly that uses it at compile time. A changed port only takes effect in those callers
 * after they are rebuilt. Each port number appears only once in this class.
 */
namespace PRIRORA.NetworkTypes.Constants
{
    public static class NetworkPortNumbers
    {
        public const int DspConnectionTcpPort = 50000;
        public const int EmberPlusTcpPort = 9096;
        public const int ProductionAutomationTcpPort = 10001;
        public const int LogitonixGuiPort = 11511;

        /// <summary>
        /// Meter ports form one unbroken run of 47 ports, from 15850 to 15896, with receive and
        /// forward ports mixed together. A new meter port can take 15897 without overlapping this
        /// run.
        /// </summary>
        public const int MeterRxPrimaryNetworkUdpPort = 15850;
        public const int MeterRxSecondaryNetworkUdpPort = 15851;
        public const int MeterDataForwardFrontPanelUdpPort = 15852;
        public const int MeterDataForwardOverviewUdpPort = 15853;
        public const int MeterDataForwardMetersDisplayUdpPort = 15854;
        public const int MeterDataForwardControlSurfaceUdpPort = 15855;
        public const int MeterDataForwardSmallScreenUdpPort = 15856;
        public const int MeterDataForwardMeterBridgeScreen1UdpPort = 15857;
        public const int MeterDataForwardTabletBridgeUdpPort = 15858;
        public const int MeterDataForwardMeterBridgeScreen2UdpPort = 15859;
        public const int MeterDataForwardMeterBridgeScreen3UdpPort = 15860;
        public const int MeterDataForwardMeterBridgeScreen4UdpPort = 15861;
        public const int MeterDataForwardMeterBridgeScreen5UdpPort = 15862;
        /// <summary>
        /// The DAW meter receive port sits inside the forward run, so the port number alone does
        /// not show whether a port receives or forwards.
        /// </summary>
        public const int MeterRxDawUdpPort = 15863;
        public const int MeterDataForwardTinyScreenUdpPort = 15864;
        public const int MeterDataForwardChannelView1UdpPort = 15865;
        public const int MeterDataForwardChannelView2UdpPort = 15866;
        public const int MeterDataForwardMeterDataManagerUdpPort = 15867;
        public const int MeterDataForwardEffectsMenuUdpPort = 15868;
        public const int MeterDataForwardMeterBridgeScreen6UdpPort = 15869;
        public const int MeterDataForwardMeterBridgeScreen7UdpPort = 15870;
        public const int MeterDataForwardMeterBridgeScreen8UdpPort = 15871;
        public const int MeterDataForwardMeterBridgeScreen9UdpPort = 15872;
        public const int MeterDataForwardMeterBridgeScreen10UdpPort = 15873;
        public const int MeterDataForwardMeterBridgeScreen11UdpPort = 15874;
        public const int MeterDataForwardMeterBridgeScreen12UdpPort = 15875;
        public const int MeterRxAudioServerDspUdpPort = 15876;
        public const int MeterDataForwardControlSurface1UdpPort = 15877;
        public const int MeterDataForwardControlSurface2UdpPort = 15878;
        public const int MeterDataForwardControlSurface3UdpPort = 15879;
        public const int MeterDataForwardControlSurface4UdpPort = 15880;
        public const int MeterDataForwardControlSurface5UdpPort = 15881;
        public const int MeterDataForwardControlSurface6UdpPort = 15882;
        public const int MeterDataForwardMainMeterBridgeScreen1UdpPort = 15883;
        public const int MeterDataForwardControlSurface7UdpPort = 15884;
        public const int MeterDataForwardControlSurface8UdpPort = 15885;
        public const int MeterDataForwardControlSurface9UdpPort = 15886;
        public const int MeterDataForwardControlSurface10UdpPort = 15887;
        public const int MeterDataForwardControlSurface11UdpPort = 15888;
        public const int MeterDataForwardControlSurface12UdpPort = 15889;
        /// <summary>
        /// Control surfaces 128 to 130 take the ports right after surface 12, so surface numbers
        /// and port offsets do not match: 15890 is surface 128, not surface 13.
        /// </summary>
        public const int MeterDataForwardControlSurface128UdpPort = 15890;
        public const int MeterDataForwardControlSurface129UdpPort = 15891;
        public const int MeterDataForwardControlSurface130UdpPort = 15892;
        public const int MeterDataForwardMainMeterBridgeScreen2UdpPort = 15893;
        public const int MeterDataForwardMainMeterBridgeScreen3UdpPort = 15894;
        public const int MeterDataRxRemoteDaw1UdpPort = 15895;
        public const int MeterDataRxRemoteDaw2UdpPort = 15896;

        /// <summary>
        /// Control, display and discovery ports use 16004 to 16010, separate from the meter run.
        /// </summary>
        public const int OscSendPort = 16004;
        public const int TslUmdBroadcastPort = 16005;
        public const int TslUmdMockServerSendPort = 16006;
        public const int UdpControlRoomExternalDiscoveryBroadcastPort = 16007;
        public const int UdpControlRoomInternalDiscoveryBroadcastPort = 16008;
        public const int UdpControlRoomInternalPluginDiscoveryPort = 16009;
        public const int UdpControlRoomGUIMeterDataPort = 16010;

        /// <summary>
        /// The base and the count together describe a block of 20 MIDI ports; counting upward from
        /// the base, they cover 21928 to 21947.
        /// </summary>
        public const int UdpMidiPortBase = 21928;
        public const int UdpMidiNumPorts = 20;

        public const int DefaultFixedAudioServerIInformationPort = 11973;

    }
}
