using System.Globalization;
using System.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.DisplayUtils
{
    public class ValueDisplayStringGeneratorTests
    {
        private static string Text(double value, DisplayAs displayAs, DisplayUnits units = DisplayUnits.DisplayUnitsUnknown,
            OutputValidity validity = OutputValidity.OutputValid, int? maxCharsExcludingUnits = null)
        {
            var old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var prepare = new RealPrepareEventArgs { DisplayAs = displayAs, DisplayUnits = units, OutputValid = validity, TravelMin = -1, TravelMax = 1, ScaledMin = 20, ScaledMax = 20000 };
                using (var generator = new ValueDisplayStringGenerator(null))
                    return generator.BuildValueDisplayString(new RealValueEventArgs(value), prepare, null, maxCharsExcludingUnits).ToString();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = old;
            }
        }

        [Fact]
        public void ARealValueIsShownInItsDisplayTypesFormAndUnits()
        {
            Assert.Equal("-3.46dB", Text(-3.456, DisplayAs.DisplayAsGain));
            Assert.Equal("Off", Text(-90, DisplayAs.DisplayAsGain));
            Assert.Equal("-90.00dB", Text(-90, DisplayAs.DisplayAsGainWithoutOff));
            Assert.Equal("2.50kHz", Text(2500, DisplayAs.DisplayAsFreq));
            Assert.Equal("70:30", Text(30, DisplayAs.DisplayAsPercentRatio));
        }

        [Fact]
        public void APanIsSplitBetweenItsSidesAndShortenedToTheLargerSideWhenRoomIsShort()
        {
            Assert.Equal("L25/75R", Text(0.5, DisplayAs.DisplayAsPanLeftRight));
            Assert.Equal("75R", Text(0.5, DisplayAs.DisplayAsPanLeftRight, maxCharsExcludingUnits: 5));
            Assert.Equal("L><R", Text(0, DisplayAs.DisplayAsPanLeftRight, maxCharsExcludingUnits: 5));
        }

        [Fact]
        public void ADelayInSamplesIsConvertedToTheChosenUnitsAndAnUnknownPairShowsTheErrorText()
        {
            // 480 samples at the default 48 kHz are 10 ms.
            Assert.Equal("10.000ms", Text(480, DisplayAs.DisplayAsDelay, DisplayUnits.DisplayUnitsMilliseconds));
            Assert.Equal("????", Text(480, DisplayAs.DisplayAsDelay, DisplayUnits.DisplayUnitsHz));
        }

        [Fact]
        public void InvalidOutputShowsNothingAndMissingPrepareDataOrInputFormShowsTheRawValue()
        {
            Assert.Equal(string.Empty, Text(-3, DisplayAs.DisplayAsGain, validity: OutputValidity.OutputInvalid));
            Assert.Equal("-3.00", Text(-3, DisplayAs.DisplayAsReal));

            using (var generator = new ValueDisplayStringGenerator(null))
            {
                Assert.Equal("-3.00", generator.FullDisplayString(new RealValueEventArgs(-3), null));
                Assert.Equal("Kick Drum", generator.FullDisplayString(
                    new NameDisplayValueEventArgs(NameEditStatus.Default, "Kick Drum", NameEditStatus.Default, "Kick"),
                    new PrepareEventArgs { OutputValid = OutputValidity.OutputValid }));
            }
        }
    }
}
