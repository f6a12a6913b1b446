/*
 * Maps each meter data receiving channel to the fixed UDP port its receiver binds. The ports run
 * from 15852 upward in enum order, except that 15863 is skipped between MeterBridgeScreen5 and
 * TinyScreen.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterDataReceiverLib
{
    public static class MeterDataChannelPortNumbers
    {
        /// <summary>
        /// Extension method, so a channel can be written as channel.UdpPortNumber();
        /// MeterDataReceiver.Init binds its local endpoint to this port.
        /// </summary>
        public static int UdpPortNumber(this MeterDataChannel meterDataChannel) {
            switch(meterDataChannel) {
                case MeterDataChannel.FrontPanel:       return 15852;
                case MeterDataChannel.Overview:         return 15853;
                case MeterDataChannel.MetersDisplay:    return 15854;
                case MeterDataChannel.ControlSurface:   return 15855;
                case MeterDataChannel.SmallScreen:      return 15856;
                case MeterDataChannel.MeterBridge:      return 15857;
                case MeterDataChannel.LiveTabletBridge: return 15858;
                case MeterDataChannel.MeterBridgeScreen2: return 15859;
                case MeterDataChannel.MeterBridgeScreen3: return 15860;
                case MeterDataChannel.MeterBridgeScreen4: return 15861;
                case MeterDataChannel.MeterBridgeScreen5: return 15862;
                case MeterDataChannel.TinyScreen:       return 15864;
                case MeterDataChannel.ChannelView1:     return 15865;
                case MeterDataChannel.ChannelView2:     return 15866;
                case MeterDataChannel.MeterDataManager: return 15867;
                default:
                    // A channel value with no case lands here; if the assert returns, -1 is handed
                    // back, which is not a valid port, so an IPEndPoint built from it throws and
                    // MeterDataReceiver.Init's catch traces the failure.
                    PriroraAssert.Assert(false, $"MeterDataChannel UdpPortNumber: Add an entry for {meterDataChannel.ToString()}");
                    return -1;
            }
        }
    }
    /// <summary>
    /// Each member needs a matching case in UdpPortNumber, or the default branch is taken.
    /// </summary>
    public enum MeterDataChannel
    {
        FrontPanel,
        Overview,
        MetersDisplay,
        ControlSurface,
        SmallScreen,
        MeterBridge,
        LiveTabletBridge,
        MeterBridgeScreen2,
        MeterBridgeScreen3,
        MeterBridgeScreen4,
        MeterBridgeScreen5,
        TinyScreen,
        ChannelView1,
        ChannelView2,
        MeterDataManager,
    }
}
