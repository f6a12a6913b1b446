using System;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.MeterDataReceiverLib
{
    /// <summary>
    /// The process's one meter data receiver, listening on the second channel view's port, as that
    /// program starts it; the test sends it meter packets over UDP on 127.0.0.1.
    /// </summary>
    public class MeterDataReceiverTests
    {
        private static readonly Lazy<int> s_port = new Lazy<int>(() =>
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.ChannelView2);
            return MeterDataChannel.ChannelView2.UdpPortNumber();
        });

        /// <summary>Header: message type, meter type (the name map id), unused, first and last index.</summary>
        private static byte[] Packet(int messageType, int meterType, int first, int last, byte[] values)
        {
            var packet = new byte[20 + values.Length];
            BitConverter.GetBytes(messageType).CopyTo(packet, 0);
            BitConverter.GetBytes(meterType).CopyTo(packet, 4);
            BitConverter.GetBytes(first).CopyTo(packet, 12);
            BitConverter.GetBytes(last).CopyTo(packet, 16);
            values.CopyTo(packet, 20);
            return packet;
        }

        private static byte[] Floats(params float[] values)
        {
            var bytes = new byte[values.Length * 4];
            for (int i = 0; i < values.Length; i++) BitConverter.GetBytes(values[i]).CopyTo(bytes, i * 4);
            return bytes;
        }

        /// <summary>Sends the packet until the slot shows the value (the receiver's thread may still be starting).</summary>
        private static double SendUntil(byte[] packet, MeterEntry entry, double expected)
        {
            using (var sender = new UdpClient())
            {
                double value = double.NaN;
                for (var until = DateTime.UtcNow.AddSeconds(10); DateTime.UtcNow < until; Thread.Sleep(20))
                {
                    sender.Send(packet, packet.Length, "127.0.0.1", s_port.Value);
                    Thread.Sleep(20);
                    value = PRIRORA.MeterSlotsLib.MeterSlots.GetRawMeterValue(entry);
                    if (value == expected) break;
                }
                return value;
            }
        }

        [Fact]
        public void DspFloatPacketsAndDawPacketsOnTheChannelPortFillTheDspAndDawMeters()
        {
            Assert.Equal(0.5, SendUntil(Packet(0, 3, 6, 7, Floats(0.25f, 0.5f)), new MeterEntry(MeterDomain.Dsp, 3, 7), 0.5));
            Assert.Equal(0.25, PRIRORA.MeterSlotsLib.MeterSlots.GetRawMeterValue(new MeterEntry(MeterDomain.Dsp, 3, 6)));

            // A DAW meter is its signal level, its peak and its overload flag (1 is overload).
            Assert.Equal(9, SendUntil(Packet(2, 0, 4, 4, new byte[] { 9, 11, 1 }), new MeterEntry(MeterDomain.Daw, 0, 4), 9));
            Assert.True(PRIRORA.MeterSlotsLib.MeterSlots.GetMeterOverload(new MeterEntry(MeterDomain.Daw, 0, 4)));
        }

        [Fact]
        public void APacketWhoseIndexRangeRunsPastItsValuesIsDropped()
        {
            using (var sender = new UdpClient())
            {
                byte[] tooShort = Packet(0, 5, 10, 12, Floats(0.75f));
                sender.Send(tooShort, tooShort.Length, "127.0.0.1", s_port.Value);
            }
            // A valid packet sent after it shows that the receiver has handled both.
            Assert.Equal(0.125, SendUntil(Packet(0, 5, 20, 20, Floats(0.125f)), new MeterEntry(MeterDomain.Dsp, 5, 20), 0.125));

            Assert.NotEqual(0.75, PRIRORA.MeterSlotsLib.MeterSlots.GetRawMeterValue(new MeterEntry(MeterDomain.Dsp, 5, 10)));
        }
    }
}
