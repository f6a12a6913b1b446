using System;
using PRIRORA.DisplayUtils.Laws;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.DisplayUtils
{
    public class LawTests
    {
        static RealPrepareEventArgs Range(double min, double max, ScaleType scale = ScaleType.Linear)
            => new RealPrepareEventArgs { TravelMin = min, TravelMax = max, ScaledMin = min, ScaledMax = max, MappingScale = scale };

        [Fact]
        public void A_fader_gain_function_gets_the_fader_law_with_0dB_at_its_table_point()
        {
            var args = Range(-10000, 10);
            args.DisplayAs = DisplayAs.DisplayAsGain;

            var law = LawBuilder.MakeMeALaw(args, 4095);

            Assert.IsType<FaderGainLaw>(law);
            Assert.Equal(3241, law.FunctionToControl(0), 6);
            Assert.Equal(0, law.ControlToFunction(3241), 6);
            Assert.Equal(-10000, law.ControlToFunction(0));
            Assert.Equal(10, law.ControlToFunction(4095));
        }

        [Fact]
        public void Other_functions_get_a_linear_position_converter_and_non_real_args_get_no_law()
        {
            var law = LawBuilder.MakeMeALaw(Range(0, 100), 1000);

            Assert.IsType<PositionConverter>(law);
            Assert.Equal(25, law.ControlToFunction(250), 6);
            Assert.Equal(750, law.FunctionToControl(75), 6);
            Assert.Null(LawBuilder.MakeMeALaw(new MeterPrepareEventArgs(), 1000));
        }

        [Fact]
        public void Inverted_travel_mirrors_the_position()
        {
            var args = Range(0, 100);
            args.TravelInverted = true;
            var law = new PositionConverter(args, 1000);

            Assert.Equal(75, law.ControlToFunction(250), 6);
            Assert.Equal(250, law.FunctionToControl(75), 6);
        }

        [Fact]
        public void Acceleration_maps_through_the_quadratic_mapper_both_ways()
        {
            var args = Range(0, 100);
            args.AccelerateBelow = 20;
            args.AccelerateAbove = 80;
            var law = new PositionConverter(args, 1000);

            // The first quarter of the travel curves up to the lower knee; the middle is linear.
            Assert.Equal(20, law.ControlToFunction(250), 6);
            Assert.Equal(50, law.ControlToFunction(500), 6);
            var curved = law.ControlToFunction(100);
            Assert.Equal(5.6, curved, 6); // 8 on a straight line: finer control near the end
            Assert.Equal(100, law.FunctionToControl(curved), 6);
        }

        [Fact]
        public void A_logarithmic_range_through_zero_is_refused()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new PositionConverter(Range(0, 100, ScaleType.Logarithmic), 1000));
        }
    }
}
