using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Laws;
using Xunit;

namespace PRIRORA.Tests.TalbeVik
{
    public class LawTests
    {
        private static RealPrepareEventArgs Args(double scaledMin, double scaledMax, ScaleType scale = ScaleType.Linear)
        {
            return new RealPrepareEventArgs
            {
                TravelMin = scaledMin,
                TravelMax = scaledMax,
                ScaledMin = scaledMin,
                ScaledMax = scaledMax,
                MappingScale = scale
            };
        }

        [Fact]
        public void LinearControlMapsToTheFunctionAndBack()
        {
            ILaw law = LawBuilder.MakeMeALaw(Args(0, 100), 1000, usePositionConverter: true);

            Assert.Equal(50, law.ControlToFunction(500), 9);
            Assert.Equal(500, law.FunctionToControl(50), 9);
        }

        [Fact]
        public void LogarithmicLawPutsTheGeometricMeanMidTravel()
        {
            var law = new PositionConverter(Args(10, 1000, ScaleType.Logarithmic), 1000);

            Assert.Equal(100, law.ControlToFunction(500), 6);
            Assert.Equal(500, law.FunctionToControl(100), 6);
        }

        [Fact]
        public void EndZonesSnapToTheTravelLimits()
        {
            var args = Args(10, 90);
            args.TravelMin = 0;
            args.TravelMax = 100;
            var law = new PositionConverter(args, 1000);

            Assert.Equal(0, law.ControlToFunction(2));
            Assert.Equal(100, law.ControlToFunction(998));
            Assert.Equal(10, law.ControlToFunction(2.5), 9);
        }

        [Fact]
        public void InvertedTravelMirrorsThePosition()
        {
            var args = Args(0, 100);
            args.TravelInverted = true;
            var law = new PositionConverter(args, 1000);

            Assert.Equal(80, law.ControlToFunction(200), 9);
            Assert.Equal(200, law.FunctionToControl(80), 9);
        }

        [Fact]
        public void FunctionValuesOutsideTheRangeClampToTheControlEnds()
        {
            var law = new PositionConverter(Args(0, 100), 1000);

            Assert.Equal(0, law.FunctionToControl(-5));
            Assert.Equal(1000, law.FunctionToControl(150));
        }

        [Fact]
        public void AcceleratedLawStaysInvertible()
        {
            var args = Args(0, 100);
            args.AccelerateBelow = 20;
            args.AccelerateAbove = 80;
            var law = new PositionConverter(args, 1000);

            foreach (var position in new[] { 100.0, 500.0, 900.0 })
                Assert.Equal(position, law.FunctionToControl(law.ControlToFunction(position)), 6);
        }

        [Fact]
        public void SpacemapSpreadLawIsLogarithmicForASpreadParameter()
        {
            var args = Args(0, 99);
            args.DisplayAs = DisplayAs.DisplayAsSpacemapSpread;
            ILaw law = LawBuilder.MakeMeALaw(args, 1000, preferredLaw: new SpacemapSpreadLaw(args, 1000, 0));

            Assert.IsType<SpacemapSpreadLaw>(law);
            Assert.Equal(9, law.ControlToFunction(500), 9);
            Assert.Equal(500, law.FunctionToControl(9), 9);
            args.DisplayAs = DisplayAs.DisplayAsSpacemapRate;
            Assert.IsNotType<SpacemapSpreadLaw>(LawBuilder.MakeMeALaw(args, 1000, preferredLaw: new SpacemapSpreadLaw(args, 1000, 0)));
        }

        [Fact]
        public void GainFaderLawIsOnlyForAParameterShownAsGain()
        {
            var args = Args(-10000, 10);
            args.DisplayAs = DisplayAs.DisplayAsGain;
            Assert.IsType<TempestFaderGainLaw>(TempestFaderGainLaw.BuildLawIfCompatible(args, 1000, 0));

            args.DisplayAs = DisplayAs.DisplayAsSpacemapRate;
            Assert.Null(TempestFaderGainLaw.BuildLawIfCompatible(args, 1000, 0));
        }

        [Fact]
        public void NonRealParameterGetsNoLaw()
        {
            Assert.Null(LawBuilder.MakeMeALaw(new PrepareEventArgs(), 1000));
        }
    }
}
