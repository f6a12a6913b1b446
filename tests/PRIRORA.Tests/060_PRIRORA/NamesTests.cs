using System;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.DisplayNames;
using PRIRORA.DisplayUtils.DisplayStrings;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using Xunit;

namespace PRIRORA.Tests.DisplayUtils
{
    public class NamesTests
    {
        [Fact]
        public void Sync_sources_round_trip_through_their_display_strings()
        {
            Assert.Equal("BLII MADI", SyncSource.MadiOnBlacklight.ToDisplayString());
            Assert.True("Word".ToSyncSource(out var source));
            Assert.Equal(SyncSource.Word, source);
            Assert.False("word".ToSyncSource(out source));
            Assert.Equal(SyncSource.Internal, source);
            Assert.Equal(string.Empty, SyncSource.Spdif.ToDisplayString());
        }

        [Fact]
        public void Only_the_input_carrying_sync_sources_have_inputs()
        {
            Assert.True(SyncSource.Madi.HasInputs());
            Assert.True(SyncSource.Video.HasInputs());
            Assert.False(SyncSource.Word.HasInputs());
        }

        [Fact]
        public void Sample_rates_round_trip_through_their_descriptions()
        {
            Assert.Equal("48 kHz", SampleRate.Rate48000.ToDisplayName());
            Assert.Equal(SampleRate.Rate48000, "48 kHz".ToSampleRate());
            Assert.Null("47 kHz".ToSampleRate());
        }

        [Fact]
        public void Enum_display_names_name_each_member_and_refuse_unknown_values()
        {
            Assert.Equal("Group Scenes", FilterUpdateMode.EditGroup.FullDisplayName());
            Assert.Equal("Unknown", FilterUpdateMode.Unknown.FullDisplayName());
            Assert.Equal("Input", RensaviaOutputPairSettings.ClockSelection.FromRx.FullDisplayName());
            Assert.Equal("x4", RensaviaOutputPairSettings.Rate.X4.FullDisplayName());
            Assert.Throws<ArgumentOutOfRangeException>(() => ((RensaviaOutputPairSettings.Rate)99).FullDisplayName());
        }

        [Fact]
        public void Channel_modes_are_found_by_format_name_and_leg_count()
        {
            Assert.Equal(ChannelModes.FiveOne, ChannelModesUtilities.GetChannelMode("5.1", 6));
            Assert.Equal(ChannelModes.EightWide, ChannelModesUtilities.GetChannelMode(null, 8));
            Assert.Equal(ChannelModes.None, ChannelModesUtilities.GetChannelMode("5.1", 8));
            Assert.Equal(12, ChannelModesUtilities.GetNumLegs(ChannelModes.SevenOneFour));
        }

        [Fact]
        public void Name_values_append_their_format_component_only_when_set()
        {
            var text = new NameValueDisplayText("Input 1", "In1");
            Assert.Equal("Input 1", text.LongNameWithFormatComponent);
            Assert.Equal("In1", text.BuildShortNameWithFormatSuffix());

            text.FormatComponent = "L";
            Assert.Equal("Input 1 L", text.LongNameWithFormatComponent);
            Assert.Equal("In1 L", text.BuildShortNameWithFormatSuffix());
        }

        [Fact]
        public void Value_text_separates_units_only_when_asked()
        {
            var text = new ValueDisplayText("-3.0") { UnitsSuffix = "dB" };
            Assert.Equal("-3.0dB", text.ToString());
            text.SeparateUnitsWithSpace = true;
            Assert.Equal("-3.0 dB", text.ToString());
        }

        [Fact]
        public void A_led_ring_too_wide_for_the_display_shows_its_value_and_centre_led()
        {
            Assert.Equal("5*", new DawLedRingValueEventArgs(0x45).DawLedRingDisplayString(3));
            Assert.Equal("5", new DawLedRingValueEventArgs(0x05).DawLedRingDisplayString(3));
        }
    }
}
