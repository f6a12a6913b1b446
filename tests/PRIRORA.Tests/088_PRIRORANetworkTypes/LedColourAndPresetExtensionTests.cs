using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.NetworkTypes
{
    public class LedColourAndPresetExtensionTests
    {
        [Fact]
        public void An_led_colour_gives_its_rgb565_value()
        {
            Assert.Equal((ushort)0xF800, LedColourType.Red.ToRgb565());
            Assert.Equal((ushort)0xFC58, LedColourType.Pink.ToRgb565());
        }

        [Fact]
        public void An_led_colour_lights_its_backlight_colour_and_black_lights_none()
        {
            Assert.Equal(BacklightColour.LightBlue, LedColourType.Cyan.GetBacklightColourFromLedColourType());
            Assert.Equal(BacklightColour.Off, LedColourType.Black.GetBacklightColourFromLedColourType());
        }

        /// <summary>
        /// A path section preset's file extension is its regularity's suffix (PresetPathRegularitySuffixes.cfg)
        /// followed by the section's and ".pre"; a rack preset has a fixed one.
        /// </summary>
        [Fact]
        public void A_presets_file_extension_follows_its_data()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            var fader = new PresetCommandArg { DataType = PresetDataType.PathElem, PresetRegularity = AssignerRegularity.PerAux, PathSectionType = PresetUISection.Fader };

            Assert.Equal(".aux.fader.pre", PresetExtensionHelper.GetFileExtFromPresetData(fader));
            Assert.Equal(".fxrackpre", PresetExtensionHelper.GetFileExtFromPresetData(new PresetCommandArg { DataType = PresetDataType.FXRack }));
        }

        [Fact]
        public void A_preset_without_a_data_type_has_no_file_extension()
        {
            Assert.Throws<ArgumentException>(() => PresetExtensionHelper.GetFileExtFromPresetData(new PresetCommandArg()));
        }

        /// <summary>
        /// Only the whole path, input and fader sections' filters depend on the regularity.
        /// </summary>
        [Fact]
        public void A_sections_preset_filters_name_the_regularity_only_where_it_counts()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);

            Assert.Equal(new[] { ".chan.input.pre" }, PresetExtensionHelper.PresetSuffixFilterList(PresetUISection.Input, AssignerRegularity.PerChan));
            Assert.Equal(new[] { ".eq.pre" }, PresetExtensionHelper.PresetSuffixFilterList(PresetUISection.Equaliser, AssignerRegularity.PerChan));
        }
    }
}
