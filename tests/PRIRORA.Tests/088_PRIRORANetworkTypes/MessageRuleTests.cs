using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.NetworkTypes
{
    public class MessageRuleTests
    {
        [Theory]
        [InlineData(3, false, "Gn")]
        [InlineData(4, false, "Gain")]
        [InlineData(100, false, "Gain")]
        [InlineData(0, false, "")]
        public void The_legend_chosen_is_the_longest_that_fits(int maxChars, bool compact, string expected)
        {
            Assert.Equal(expected, PrepareEventArgs.LegendNotLongerThan(new[] { "Gain", "Gn", "G" }, maxChars, compact));
        }

        [Fact]
        public void Equally_long_legends_give_the_first_and_no_legends_give_an_empty_string()
        {
            Assert.Equal("Ab", PrepareEventArgs.LegendNotLongerThan(new[] { "Ab", "Cd" }, 2));
            Assert.Equal(string.Empty, PrepareEventArgs.LegendNotLongerThan(null, 5));
        }

        [Fact]
        public void Programmatic_input_is_marked_by_its_sequence_number()
        {
            var value = new RealValueEventArgs(1);
            Assert.Equal(AssignerArgs.NoSequenceNo, value.SequenceNo);
            Assert.False(value.IsProgrammaticInput);

            value.MarkAsProgrammaticInput();

            Assert.True(value.IsProgrammaticInput);
        }

        [Fact]
        public void An_enum_value_is_found_by_name_or_by_description_and_shared()
        {
            var byName = EnumValueEventArgs<SampleRate>.GetEnumValueEventArgs("Rate48000");
            var byDescription = EnumValueEventArgs<SampleRate>.GetEnumValueEventArgs("48 kHz");

            Assert.Equal(SampleRate.Rate48000, byName.EnumValue);
            Assert.Same(byName, byDescription);
            Assert.False("no such rate".TryGetEnumValue(out SampleRate _));
        }

        [Fact]
        public void Short_labels_fall_back_to_the_description_only_when_asked()
        {
            Assert.Equal("48k", SampleRate.Rate48000.ToShortDescription());
            Assert.Equal("n/a", SampleRate.NoSampleRate.ToShortDescription(true));
            Assert.Equal("NoSampleRate", SampleRate.NoSampleRate.ToShortDescription());
            Assert.Equal(new[] { "48k", "48 kHz" }, SampleRate.Rate48000.ToLegends());
        }

        [Fact]
        public void A_function_id_hashes_by_its_parts_and_a_modified_copy_keeps_the_parts_not_given()
        {
            var id = new FunctionId("Gain", AssignerRegularity.PerChan, 4, 0);
            var same = new FunctionId("Gain", AssignerRegularity.PerChan, 4, 0);
            var other = id.CloneAndModify(regular: 5);

            Assert.Equal(id, same);
            Assert.Equal(id.HashU64, same.HashU64);
            Assert.NotEqual(id.HashU64, other.HashU64);
            Assert.Equal("Gain", other.Name);
            Assert.Equal(AssignerRegularity.PerChan, other.Regularity);
            Assert.Equal(5, other.Regular);
        }

        [Fact]
        public void A_subnet_validation_with_no_error_string_hashes_and_equals_its_like()
        {
            var value = new SubnetValidationValueEventArgs { SubnetIsClashing = true, SubnetClashErrorStr = null };
            var same = new SubnetValidationValueEventArgs { SubnetIsClashing = true, SubnetClashErrorStr = null };

            Assert.Equal(same, value);
            Assert.Equal(same.GetHashCode(), value.GetHashCode());
        }

        [Fact]
        public void A_user_name_without_a_long_name_compares_and_hashes_without_throwing()
        {
            var a = new NameValueEventArgs(NameEditStatus.User, null);
            var b = new NameValueEventArgs(NameEditStatus.User, null);

            Assert.True(a.Equals(b));
            Assert.False(a.Equals(new NameValueEventArgs(NameEditStatus.User, "Vox")));
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
        }
    }
}
