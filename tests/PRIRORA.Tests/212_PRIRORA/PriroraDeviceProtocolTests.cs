using System;
using System.Linq;
using PRIRORA.ValdaRio;
using Xunit;
using RxMessage = PRIRORA.TempestSerialProtocol.RxMessage;
using TxMessage = PRIRORA.TempestSerialProtocol.TxMessage;

namespace PRIRORA.Tests.ValdaRio
{
    public class PriroraDeviceProtocolTests
    {
        private static PriroraDeviceProtocol OpenProtocol(FakeDevice device)
        {
            var protocol = new PriroraDeviceProtocol(device);
            Assert.True(protocol.Open());
            return protocol;
        }

        [Fact]
        public void OpenConfiguresTheLineWithTheDefaultsOrTheGivenSettings()
        {
            var device = new FakeDevice("PROTO-OPEN");
            using (var protocol = OpenProtocol(device))
            {
                Assert.Equal(115200u, device.BaudRate);
                Assert.Equal(PriroraDeviceCommunication.StopBits.One, device.Line.StopBits);
                Assert.Equal(PriroraDeviceCommunication.Parity.None, device.Line.Parity);
                Assert.Equal(PriroraDeviceCommunication.WordLength.Eight, device.Line.WordLength);
                Assert.Equal(PriroraDeviceCommunication.FlowControlType.None, device.Flow.FlowControlType);
                Assert.Equal(5000u, device.ReadTimeoutMs);
                Assert.Equal(5000u, device.WriteTimeoutMs);
                Assert.Equal(2, device.LatencyMs);
                Assert.True(device.EventRegistered);
                Assert.True(device.Purged);

                protocol.SetDefaultBaudRate(9600);
                protocol.SetDefaultReadTimeoutMs(250);
                protocol.SetDefaultDeviceFlowControl(new PriroraDeviceCommunication.FlowControl(PriroraDeviceCommunication.FlowControlType.RtsCts, 17, 19));
                Assert.Equal(115200u, device.BaudRate);
                Assert.True(protocol.Open());
                Assert.Equal(9600u, device.BaudRate);
                Assert.Equal(250u, device.ReadTimeoutMs);
                Assert.Equal(PriroraDeviceCommunication.FlowControlType.RtsCts, device.Flow.FlowControlType);
            }
        }

        [Fact]
        public void OpenClosesTheDeviceAgainWhenASettingFails()
        {
            var device = new FakeDevice("PROTO-OPENFAIL") { BaudRateFails = true };
            using (var protocol = new PriroraDeviceProtocol(device))
            {
                Assert.False(protocol.Open());
                Assert.False(device.IsOpen);
                Assert.False(protocol.ConnectionOpen);
            }
        }

        [Fact]
        public void SendMessageWaitForReplySkipsNoiseAndOtherMessagesAndReturnsTheReply()
        {
            var device = new FakeDevice("PROTO-REPLY");
            device.Responder = sent => new byte[] { 0x00, 0x12 }
                .Concat(FakeDevice.Frame(MessageCodes.USB_GET_TILE_ID, 9))
                .Concat(FakeDevice.Frame(MessageCodes.USB_GET_HW_VERSION, 7, 3)).ToArray();
            using (var protocol = OpenProtocol(device))
            {
                var reply = protocol.SendMessageWaitForReply(MessageCodes.USB_GET_HW_VERSION);

                Assert.NotNull(reply);
                Assert.Equal(MessageCodes.USB_GET_HW_VERSION, reply.Code);
                Assert.Equal(7, reply.GetByte());
                Assert.Equal(3, reply.GetByte());
                RxMessage.Return(reply);
                Assert.Equal(new byte[] { 0xFF, MessageCodes.USB_GET_HW_VERSION }, device.Sent.Take(2));
            }
        }

        [Fact]
        public void ReceiveTellsATimeoutFromABadChecksumAndAClosedDevice()
        {
            var device = new FakeDevice("PROTO-RECEIVE");
            using (var protocol = OpenProtocol(device))
            {
                Assert.Equal(PriroraDeviceProtocol.ReceiveStatus.TimeOut, protocol.Receive(50, out var none));
                Assert.Null(none);

                var corrupt = FakeDevice.Frame(MessageCodes.USB_DO_SWITCH_EVENT, 4, 1);
                corrupt[corrupt.Length - 1]++;
                device.Feed(corrupt);
                Assert.Equal(PriroraDeviceProtocol.ReceiveStatus.ReadError, protocol.Receive(500, out var bad));
                Assert.Null(bad);

                device.Feed(FakeDevice.Frame(MessageCodes.USB_DO_SWITCH_EVENT, 4, 1));
                Assert.Equal(PriroraDeviceProtocol.ReceiveStatus.Successful, protocol.Receive(500, out var good));
                Assert.Equal(MessageCodes.USB_DO_SWITCH_EVENT, good.Code);
                RxMessage.Return(good);

                Assert.True(protocol.Close());
                Assert.Equal(PriroraDeviceProtocol.ReceiveStatus.ReadError, protocol.Receive(500, out _));
            }
        }

        [Fact]
        public void SendResendsTheUnsentTailUntilTheWholeFrameIsOutAndFailsWhenNothingGoes()
        {
            var device = new FakeDevice("PROTO-PARTIAL") { MaxBytesPerSend = 2 };
            using (var protocol = OpenProtocol(device))
            {
                var message = TxMessage.Allocate(MessageCodes.USB_SET_FADER_POSITION);
                message.AddBuffer(new byte[] { 1, 2, 3, 4, 5 });
                message.End();
                var frame = message.Buffer.Take(message.Length).ToArray();

                Assert.True(protocol.Send(message));
                Assert.Equal(frame, device.Sent);

                device.MaxBytesPerSend = 0;
                Assert.False(protocol.Send(message));
                TxMessage.Return(message);
            }
        }

        [Fact]
        public void SendAndFlushNeedAnOpenConnection()
        {
            var device = new FakeDevice("PROTO-UNOPENED");
            using (var protocol = new PriroraDeviceProtocol(device))
            {
                var message = TxMessage.Allocate(MessageCodes.USB_INIT_TILE);
                message.End();
                Assert.False(protocol.Send(message));
                TxMessage.Return(message);
                Assert.False(protocol.Flush());
                Assert.Empty(device.Sent);

                Assert.True(protocol.Open());
                Assert.True(protocol.Flush());
                Assert.Equal(256, device.Sent.Count);
            }
        }
    }
}
