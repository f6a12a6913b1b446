using PRIRORA.DanteZenbeniaVendor.Implementation;
using PRIRORA.DanteZenbeniaVendor.Implementation.Messaging;
using Xunit;

namespace PRIRORA.Tests.DanteZenbeniaVendor
{
    public class MessageComposerTests
    {
        [Fact]
        public void AChannelSetCommandCarriesChannelGainFlagsAndDevice()
        {
            var deviceId = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            var gain = ChannelMessage.ConvertGainValueToSend(12f);

            using (var message = MessageComposer.Instance.ComposeChannelSetCommand(3, gain, true, true, deviceId, "set", "stagebox"))
            {
                Assert.Equal("stagebox", message.DestinationDeviceName);
                Assert.Equal(Constants.ZenbeniaVendorId, message.VendorId);
                Assert.Equal(new byte[] { 1, 0x01, 0, 0, 3, 0x00, 0x8C, 0x03, 1, 2, 3, 4, 5, 6, 7, 8 }, message.Payload.Data);
            }
        }

        [Fact]
        public void RequestsHaveAHeaderOnly()
        {
            using (var status = MessageComposer.Instance.ComposeStatusRequest("status"))
            using (var version = MessageComposer.Instance.ComposeVersionRequest("version", "stagebox"))
            {
                Assert.Equal(new byte[] { 2, (byte)Constants.Command.GetAllPre, 0, 0 }, status.Payload.Data);
                Assert.Equal(new byte[] { 1, (byte)Constants.Command.GetVer, 0, 0 }, version.Payload.Data);
            }
        }

        [Fact]
        public void GainConvertsBothWays()
        {
            Assert.Equal(-6f, ChannelMessage.ConvertReceivedGainValue(ChannelMessage.ConvertGainValueToSend(-6f)));
            Assert.Equal(0x8000, ChannelMessage.ConvertGainValueToSend(0f));
        }
    }
}
