using System.Collections.Generic;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using Xunit;
using static PRIRORA.DisplayUtils.MeterFormatConverter;

namespace PRIRORA.Tests.DisplayUtils
{
    public class MeterFormatTests
    {
        static MeterPrepareEventArgs.SourceInfo Source(int meter, string label, FormatComponentType type, double x, double y = 0, double z = 0)
            => new MeterPrepareEventArgs.SourceInfo(new MeterEntry(1, meter), new MeterSourceFormattingInfo(label, type, x, y, z));

        static MeterPrepareEventArgs FiveOne() => new MeterPrepareEventArgs
        {
            SourceInfoList = new List<MeterPrepareEventArgs.SourceInfo>
            {
                Source(0, "L", FormatComponentType.Xyz, -1), Source(1, "R", FormatComponentType.Xyz, 1),
                Source(2, "C", FormatComponentType.Xyz, 0), Source(3, "LFE", FormatComponentType.Sub, 0),
                Source(4, "Ls", FormatComponentType.Xyz, -1, 1), Source(5, "Rs", FormatComponentType.Xyz, 1, 1),
            }
        };

        [Fact]
        public void Sources_that_fit_get_a_bar_each_with_their_own_labels()
        {
            var bars = ProcessPrepareData(8, FiveOne());

            Assert.Equal(new[] { "L", "R", "C", "LFE", "Ls", "Rs" }, bars.Select(b => b.Label));
            Assert.All(bars, b => Assert.Single(b.MeterEntries));
        }

        [Fact]
        public void Surround_grouping_puts_the_sub_in_the_LF_bar_and_rear_sources_in_the_surround_bars()
        {
            var bars = ProcessPrepareData(8, FiveOne(), useLargestPossibleFormat: true);

            Assert.Equal(new[] { "L", "R", "C", "LF", "Ls", "Rs" }, bars.Select(b => b.Label));
            Assert.Equal(new MeterEntry(1, 3), bars[3].MeterEntries.Single());
            Assert.Equal(new MeterEntry(1, 4), bars[4].MeterEntries.Single());
        }

        [Fact]
        public void On_a_stereo_display_a_centred_source_feeds_both_bars()
        {
            var bars = ProcessPrepareData(2, FiveOne());

            Assert.Equal(new[] { "L", "R" }, bars.Select(b => b.Label));
            Assert.Contains(new MeterEntry(1, 2), bars[0].MeterEntries);
            Assert.Contains(new MeterEntry(1, 2), bars[1].MeterEntries);
        }

        [Fact]
        public void Height_sources_go_to_the_secondary_display_with_height_labels()
        {
            var args = new MeterPrepareEventArgs
            {
                SourceInfoList = new List<MeterPrepareEventArgs.SourceInfo>
                {
                    Source(0, "L", FormatComponentType.Xyz, -1), Source(1, "R", FormatComponentType.Xyz, 1),
                    Source(2, "C", FormatComponentType.Xyz, 0),
                    Source(3, "Ltf", FormatComponentType.Xyz, -1, 0, 1), Source(4, "Rtf", FormatComponentType.Xyz, 1, 0, 1),
                    Source(5, "Ctf", FormatComponentType.Xyz, 0, 0, 1),
                }
            };

            ProcessPrepareData(args, 2, 2, out var primary, out var secondary);

            Assert.Equal(new[] { "L", "R" }, primary.Select(b => b.Label));
            Assert.Equal(new[] { "Lt", "Rt" }, secondary.Select(b => b.Label));
            Assert.Equal(2, secondary[0].MeterEntries.Count);
        }
    }
}
