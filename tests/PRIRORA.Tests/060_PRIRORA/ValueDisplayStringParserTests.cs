using System.Globalization;
using System.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.DisplayUtils
{
    /// <summary>
    /// Typed text is read back into a value by the value's display type (`ValueDisplayStringParser.ParseString`,
    /// the entry the front panel's SNMP credentials transfer parses its text with).
    /// </summary>
    public class ValueDisplayStringParserTests
    {
        private static bool Parse(string text, PrepareEventArgs prepare, out ValueEventArgs value)
        {
            var old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                return ValueDisplayStringParser.ParseString(text, prepare, out value);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = old;
            }
        }

        [Fact]
        public void TypedTextBecomesTheValueOfItsDisplayType()
        {
            var gain = new RealPrepareEventArgs { DisplayAs = DisplayAs.DisplayAsGain, TravelMin = -100, TravelMax = 10 };
            Assert.True(Parse("-6.5dB", gain, out var value));
            Assert.Equal(-6.5, ((RealValueEventArgs)value).RealValue);

            var ratio = new RealPrepareEventArgs { DisplayAs = DisplayAs.DisplayAsPercentRatio, TravelMin = 0, TravelMax = 100 };
            Assert.True(Parse("25:75", ratio, out value));
            Assert.Equal(75, ((RealValueEventArgs)value).RealValue);

            Assert.True(Parse("Vocal", new PrepareEventArgs { DisplayAs = DisplayAs.DisplayAsString }, out value));
            Assert.Equal("Vocal", ((TextValueEventArgs)value).TxtValue);

            Assert.True(Parse("Lead Vocal", new PrepareEventArgs { DisplayAs = DisplayAs.LongName }, out value));
            Assert.Equal(NameEditStatus.User, ((LongNameSetValueEventArgs)value).LongNameEditStatus);
        }

        [Fact]
        public void OffAndOutOfRangeTextIsClampedToTheTravelAndReportedAsNotInRange()
        {
            var gain = new RealPrepareEventArgs { DisplayAs = DisplayAs.DisplayAsGain, TravelMin = -100, TravelMax = 10 };
            Assert.False(Parse("Off", gain, out var value));
            Assert.Equal(-100, ((RealValueEventArgs)value).RealValue);

            Assert.False(Parse("20", gain, out value));
            Assert.Equal(10, ((RealValueEventArgs)value).RealValue);

            Assert.False(Parse("loud", gain, out value));
            Assert.Null(value);
        }

        [Fact]
        public void AnIntegerTooLargeForItsTypeGivesNothingInsteadOfThrowing()
        {
            var level = new IntPrepareEventArgs { TravelMin = 0, TravelMax = 100 };
            Assert.False(Parse("99999999999", level, out var value));
            Assert.Null(value);
        }

        [Fact]
        public void ARatioWithBothPartsZeroIsRejected()
        {
            var ratio = new RealPrepareEventArgs { DisplayAs = DisplayAs.DisplayAsPercentRatio, TravelMin = 0, TravelMax = 100 };
            Assert.False(Parse("0:0", ratio, out var value));
            Assert.Null(value);
        }

        [Fact]
        public void ADecimalTypedWithTheCulturesCommaSeparatorKeepsItsValue()
        {
            var old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var gain = new RealPrepareEventArgs { DisplayAs = DisplayAs.DisplayAsGain, TravelMin = -100, TravelMax = 10 };
                Assert.True(ValueDisplayStringParser.ParseString("-6,5dB", gain, out var value));
                Assert.Equal(-6.5, ((RealValueEventArgs)value).RealValue);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = old;
            }
        }
    }
}
