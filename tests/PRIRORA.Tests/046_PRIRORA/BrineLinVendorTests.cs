using PRIRORA.DanteBrineLinVendor.Implementation;
using PRIRORA.DanteBrineLinVendor.Implementation.Messaging;
using Xunit;

namespace PRIRORA.Tests.DanteBrineLinVendor
{
    public class MessageComposerTests
    {
        [Fact]
        public void AChannelCommandHasACommandHeaderAndAnEightByteBody()
        {
            using (var message = MessageComposer.Instance.ComposeChannelCommand(Constants.Command.SetChannelPhantom, 5, 1, "phantom", "rack"))
            {
                Assert.Equal("rack", message.DestinationDeviceName);
                Assert.Equal(new byte[]
                {
                    0, 0, 0, 32, 0, 0, 0, 6, 0, 0, 0, 8, 0, 0, 0, 0,
                    (byte)Constants.Command.SetChannelPhantom, 0, 5, 1, 0, 0, 0, 0
                }, message.Payload.Data);
            }
        }

        [Fact]
        public void ADeviceCommandSendsItsValueBigEndian()
        {
            using (var message = MessageComposer.Instance.ComposeDeviceCommand(Constants.Command.SetTrimHeadroom, -2, "headroom"))
            {
                Assert.Equal(new byte[] { (byte)Constants.Command.SetTrimHeadroom, 0, 0xFF, 0xFE }, SubArray(message.Payload.Data, 16, 4));
            }
        }

        [Fact]
        public void AStatusRequestIsAHeaderWithNoUnit()
        {
            using (var message = MessageComposer.Instance.ComposeStatusRequest("status"))
            {
                Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0 }, message.Payload.Data);
            }
        }

        private static byte[] SubArray(byte[] data, int start, int count)
        {
            var result = new byte[count];
            System.Array.Copy(data, start, result, 0, count);
            return result;
        }
    }
}
