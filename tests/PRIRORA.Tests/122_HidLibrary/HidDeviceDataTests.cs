using global::HidLibrary;
using Xunit;

namespace PRIRORA.Tests.HidLibrary
{
    public class HidDeviceDataTests
    {
        /// <summary>
        /// A touch screen with report id 1: two finger collections (tip switch, contact id, X and
        /// Y of 0 to 1000) and the contact count in the top-level collection.
        /// </summary>
        private static readonly byte[] Digitizer =
        {
            0x05, 0x0D, 0x09, 0x04, 0xA1, 0x01, 0x85, 0x01,
            0x09, 0x22, 0xA1, 0x02, 0x09, 0x42, 0x15, 0x00, 0x25, 0x01, 0x75, 0x01, 0x95, 0x01, 0x81, 0x02, 0x95, 0x07, 0x81, 0x03,
            0x09, 0x51, 0x25, 0x7F, 0x75, 0x08, 0x95, 0x01, 0x81, 0x02,
            0x05, 0x01, 0x26, 0xE8, 0x03, 0x75, 0x10, 0x95, 0x01, 0x09, 0x30, 0x81, 0x02, 0x09, 0x31, 0x81, 0x02, 0xC0,
            0x05, 0x0D, 0x09, 0x22, 0xA1, 0x02, 0x09, 0x42, 0x15, 0x00, 0x25, 0x01, 0x75, 0x01, 0x95, 0x01, 0x81, 0x02, 0x95, 0x07, 0x81, 0x03,
            0x09, 0x51, 0x25, 0x7F, 0x75, 0x08, 0x95, 0x01, 0x81, 0x02,
            0x05, 0x01, 0x26, 0xE8, 0x03, 0x75, 0x10, 0x95, 0x01, 0x09, 0x30, 0x81, 0x02, 0x09, 0x31, 0x81, 0x02, 0xC0,
            0x05, 0x0D, 0x09, 0x54, 0x25, 0x7F, 0x75, 0x08, 0x95, 0x01, 0x81, 0x02, 0xC0
        };

        private const ushort Digitizers = 0x0D, GenericDesktop = 0x01;
        private const ushort TipSwitch = 0x42, ContactId = 0x51, ContactCount = 0x54, X = 0x30, Y = 0x31;

        /// <summary>Finger 1 down as contact 5 at (500, 250), finger 2 up as contact 9 at (1000, 1000), one contact.</summary>
        private static readonly byte[] Report = { 1, 1, 5, 0xF4, 0x01, 0xFA, 0x00, 0, 9, 0xE8, 0x03, 0xE8, 0x03, 1 };

        [Fact]
        public void AReportsValuesAreReadByTheFingerCollectionTheyBelongTo()
        {
            var data = new HidDeviceData(Report, HidDeviceData.ReadStatus.Success, Digitizer);

            Assert.Equal(3, data.GetNodeCount());
            Assert.True(data.GetValue(0, Digitizers, ContactCount, out var count) && count == 1);
            Assert.True(data.GetValue(1, Digitizers, ContactId, out var first) && first == 5);
            Assert.True(data.GetValue(1, GenericDesktop, X, out var x) && x == 500);
            Assert.True(data.GetValue(1, GenericDesktop, Y, out var y) && y == 250);
            Assert.True(data.GetValue(2, Digitizers, ContactId, out var second) && second == 9);
            Assert.True(data.GetRange(2, GenericDesktop, X, out var min, out var max) && min == 0 && max == 1000);
        }

        [Fact]
        public void ATipSwitchCountsAsAUsageOnlyWhileItIsPressed()
        {
            var data = new HidDeviceData(Report, HidDeviceData.ReadStatus.Success, Digitizer);

            Assert.True(data.HasUsage(1, Digitizers, TipSwitch));
            Assert.False(data.HasUsage(2, Digitizers, TipSwitch));
            Assert.True(data.Supports(2, Digitizers, TipSwitch));
        }

        [Fact]
        public void AUsageOutsideTheCollectionIsNotFound()
        {
            var data = new HidDeviceData(Report, HidDeviceData.ReadStatus.Success, Digitizer);

            Assert.False(data.GetValue(0, GenericDesktop, X, out _));
            Assert.False(data.Supports(3, Digitizers, ContactId));
        }
    }
}
