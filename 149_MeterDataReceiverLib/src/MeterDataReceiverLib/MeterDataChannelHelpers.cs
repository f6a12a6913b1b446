/*
 * Maps each meter data channel to a fixed UDP port number, running from 15852 for FrontPanel to
 * 15858 for LiveTabletBridge.
 */
using PRIRORA.MeterDataReceiverLib;

namespace MeterDataReceiverLib
{
    public static class MeterDataChannelHelpers
    {
        public static int ToPort(this MeterDataChannel meterDataChannel)
        {
            // Any channel value outside the seven listed cases yields -1 rather than throwing an
            // exception.
            var port = meterDataChannel switch
            {
                MeterDataChannel.FrontPanel => 15852,
                MeterDataChannel.Overview => 15853,
                MeterDataChannel.MetersDisplay => 15854,
                MeterDataChannel.ControlSurface => 15855,
                MeterDataChannel.SmallScreen => 15856,
                MeterDataChannel.MeterBridge => 15857,
                MeterDataChannel.LiveTabletBridge => 15858,
                _ => -1
            };
            return port;
        }
    }
}
