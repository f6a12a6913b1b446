using System;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServerCommon
{
    /// <summary>
    /// A processing block's group-aware DSP meter (014): the meter sources its control is prepared
    /// with come from the block's meter entries.
    /// </summary>
    public class GroupAwareMeterTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        /// <summary>A block with one DSP meter, at meter index 2.</summary>
        private sealed class MeteredBlock : ProcessingBlock, IProvidesDspMeters
        {
            public MeteredBlock(int regular) : base(AssignerRegularity.PerConsole, regular, default(AutoSection), LedColourType.NotSet, true)
            {
                AddGroupAwareFunction();
            }

            public MeterEntry? GetMeterEntry(int meterIndex, int legNumber) =>
                meterIndex == 2 ? new MeterEntry(MeterDomain.Dsp, 7, 40 + legNumber) : (MeterEntry?)null;
        }

        private static int s_count;

        private static MeterPrepareEventArgs PrepareControlOf(MeteredBlock block, int blockMeterIndex)
        {
            int n = Interlocked.Increment(ref s_count);
            var meter = new DspGroupAwareMeterAssignerFunction("GroupAwareMeterTests" + n, AssignerRegularity.PerConsole,
                AssignerRegularityHelper.Min(AssignerRegularity.PerConsole), 0, block, MeterFormatBehaviour.SlaveMeter, blockMeterIndex);
            var control = new EventAssignerControl("Control.014.meter." + n, AssignerRegularity.PerConsole, 0, 0);
            MeterPrepareEventArgs prepared = null;
            control.PrepareChanged += (s, e) => prepared = e as MeterPrepareEventArgs;
            Assigner.TheAssigner.AssignById(control, meter.Id);
            return prepared;
        }

        [Fact]
        public void A_meter_is_prepared_with_the_blocks_meter_entry_and_none_where_the_block_has_none()
        {
            // The block's grouping-aware function registers with the assigner when its class is first used.
            Assert.NotNull(s_assigner.Value);
            var block = new MeteredBlock(AssignerRegularityHelper.Min(AssignerRegularity.PerConsole));

            MeterPrepareEventArgs metered = PrepareControlOf(block, 2);
            MeterPrepareEventArgs unmetered = PrepareControlOf(block, 5);

            var source = Assert.Single(metered.SourceInfoList);
            Assert.Equal(new MeterEntry(MeterDomain.Dsp, 7, 40), source.MeterEntry);
            Assert.Empty(unmetered.SourceInfoList);
        }
    }
}
