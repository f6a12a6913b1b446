/*
 * Builds the assigner control group for a parametric EQ effects rack: the rack type fixes the band
 * count, and every control name starts with a prefix that includes that count. The main group gets
 * page selectors when there is more than one page, then status LEDs and graph toggles, a block of
 * controls for each EQ band, and high-pass and low-pass filter controls. A nested page group then
 * holds four paged band slots with thumb, value and type controls. Nothing is shared between
 * calls; each call builds a new tree.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        private static ControlGroup CreateParametricEqGroup(
            ControlGroupSpecifier specifier,
            EffectsRackType rackType)
        {
            // Only Parametric6EQ yields 6; every other rack type falls through to 10, not just a
            // ten-band one.
            var bandCount = rackType == EffectsRackType.Parametric6EQ
                ? 6
                : 10;
            // Two fewer bands get per-band controls than the rack count: 6 gives 4 and 10 gives 8.
            var eqBandCount = bandCount - 2;
            // Integer division at four bands per page: 4 / 4 gives 1 page and 8 / 4 gives 2 pages.
            // Only 4 and 8 can reach this line, so nothing is truncated here.
            var pageCount = eqBandCount / 4;
            // The count in the prefix, as in "FxParametric10EQ", keeps six-band and ten-band
            // control names apart.
            var prefix = $"FxParametric{bandCount}EQ";
            var group = new ControlGroup(
                specifier.ToControlGroupId(
                    prefix));
            // Only the ten-band layout has two pages, so only it gets the two page selectors.
            if (pageCount>1)
            {
                group
                    .AddControl(
                        $"{prefix}.SelectPage1")
                    .AddControl(
                        $"{prefix}.SelectPage2");
            }

            group
                .AddControl(
                    $"{prefix}.EQInLed")
                .AddControl(
                    $"{prefix}.FilterInLed")
                .AddControl(
                    $"{prefix}.DisplayHPFGraph")
                .AddControl(
                    $"{prefix}.DisplayLPFGraph");

            // Adds one graph toggle per EQ band with the band number in its name, from
            // DisplayBand1Graph up to DisplayBand8Graph for ten bands.
            for (var band = 1; band <= eqBandCount; band++)
            {
                group.AddControl(
                    $"{prefix}.DisplayBand{band}Graph");
            }


            for (var band = 1; band <= eqBandCount; band++)
            {
                // Select and In controls carry the band number in their names. Frequency, gain, Q
                // and their displays reuse one name each and pass the band as the fourth
                // AddControl argument, so each of those names is added eqBandCount times with
                // indexes 1 upward.
                group.AddControl(
                        $"{prefix}.BandSelect{band}")
                    .AddControl(
                        $"{prefix}.BandFrequency",
                        null, null, band)
                    .AddControl(
                        $"{prefix}.BandFreqDisplay",
                        null, null, band)
                    .AddControl(
                        $"{prefix}.BandGain",
                        null, null, band)
                    .AddControl(
                        $"{prefix}.BandGainDisplay",
                        null, null, band)
                    .AddControl(
                        $"{prefix}.BandQ",
                        null, null, band)
                    .AddControl(
                        $"{prefix}.BandQDisplay",
                        null, null, band)
                    .AddControl(
                        $"{prefix}.BandIn{band}");
            }

            // These filter controls are added once, outside the band loops, whatever the band
            // count.
            group.AddControl(
                    $"{prefix}.HPFSelect")
                .AddControl(
                    $"{prefix}.HPFFrequency")
                .AddControl(
                    $"{prefix}.HPFIn")
                .AddControl(
                    $"{prefix}.LPFSelect")
                .AddControl(
                    $"{prefix}.LPFFrequency")
                .AddControl(
                    $"{prefix}.LPFIn")
                .AddControl(
                    $"{prefix}.HPFDisplay")
                .AddControl(
                    $"{prefix}.LPFDisplay")
                .AddControl(
                    $"{prefix}.HP6db")
                .AddControl(
                    $"{prefix}.HP12db")
                .AddControl(
                    $"{prefix}.LP6db")
                .AddControl(
                    $"{prefix}.LP12db");

            // The page group's id comes from the same specifier with ".Page" appended to the
            // prefix.
            var pageGroup = new ControlGroup(
                specifier.ToControlGroupId(
                    $"{prefix}.Page"));

            group.AddControlGroup(
                pageGroup);

            pageGroup
                .AddControl(
                    $"{prefix}.B1ThumbSelected")
                .AddControl(
                    $"{prefix}.B2ThumbSelected")
                .AddControl(
                    $"{prefix}.B3ThumbSelected")
                .AddControl(
                    $"{prefix}.B4ThumbSelected");

            // There are always four paged slots, matching the four bands per page used for
            // pageCount and independent of eqBandCount. They repeat the per-band layout with Paged
            // names and indexes 1 to 4.
            for (var pagedBand = 1;
                 pagedBand <= 4;
                 pagedBand++)
            {
                pageGroup
                    .AddControl(
                        $"{prefix}.PagedSelect{pagedBand}")
                    .AddControl(
                        $"{prefix}.PagedFrequency",
                        null, null, pagedBand)
                    .AddControl(
                        $"{prefix}.PagedFreqDisplay",
                        null, null, pagedBand)
                    .AddControl(
                        $"{prefix}.PagedGain",
                        null, null, pagedBand)
                    .AddControl(
                        $"{prefix}.PagedGainDisplay",
                        null, null, pagedBand)
                    .AddControl(
                        $"{prefix}.PagedQ",
                        null, null, pagedBand)
                    .AddControl(
                        $"{prefix}.PagedQDisplay",
                        null, null, pagedBand)
                    .AddControl(
                        $"{prefix}.PagedIn{pagedBand}");
            }

            // Each paged slot also gets three numbered type options and a filter type control,
            // with the slot number inside each name.
            for (var pagedBand = 1;
                 pagedBand <= 4;
                 pagedBand++)
            {
                pageGroup
                    .AddControl(
                        $"{prefix}.PagedB{pagedBand}Type1")
                    .AddControl(
                        $"{prefix}.PagedB{pagedBand}Type2")
                    .AddControl(
                        $"{prefix}.PagedB{pagedBand}Type3")
                    .AddControl(
                        $"{prefix}.PagedB{pagedBand}FilterType");
            }

            // The returned group holds the per-band and filter controls directly and the paged
            // controls through its nested page group.
            return group;
        }
    }
}
