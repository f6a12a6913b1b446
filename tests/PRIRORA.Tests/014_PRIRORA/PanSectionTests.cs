using System;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServerCommon
{
    /// <summary>
    /// A pan processing block's pan section (014, AudioServer.Common): its pan functions drive the
    /// panners that give the gains onto a destination, width is held within what the pan leaves,
    /// and the block's reset leaves the panning mode alone.
    /// </summary>
    public class PanSectionTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        /// <summary>
        /// The block's source format, as the path's format block reports it.
        /// </summary>
        private sealed class SourceFormat : IFormatAware
        {
            private readonly Format m_format;
            public SourceFormat(Format format) { m_format = format; }
            public Format GetFormat() => m_format;
            public int NumLegs => m_format.NumComponents;
            public event Action<FormatChangeType> FormatChangedEvent;
            public void Changed() => FormatChangedEvent?.Invoke(FormatChangeType.SetFormat);
        }

        /// <summary>
        /// A destination fed by the section (a bus), counting the times it is told to fetch the gains.
        /// </summary>
        private sealed class Dest : IPanningDest
        {
            public int GainsChanged;
            public void PanGainsChanged() => GainsChanged++;
            public void GetDestFormats(out Format format, out Format[] formats)
            {
                format = StandardFormats.StereoFormat;
                formats = null;
            }
        }

        private static int s_regular;

        private static PanProcessingBlock NewBlock(Format source, bool thetaPanner = false)
        {
            Assert.NotNull(s_assigner.Value);
            EarlyStaticConstruction.ConstructThem();
            var block = new PanProcessingBlock(AssignerRegularity.PerDspChan, 900 + Interlocked.Increment(ref s_regular), AutoSection.NotSet, true, thetaPanner);
            var sourceFormat = new SourceFormat(source);
            block.FormatInfo = sourceFormat;
            sourceFormat.Changed();
            return block;
        }

        private static RealGenericFunction Knob(PanProcessingBlock block, PanParameter panParameter) =>
            (RealGenericFunction)block.PanSection.GetPanningFunction(panParameter).AsGenericFunction;

        [Fact]
        public void TheLeftRightKnobPansTheSourceOntoTheDest()
        {
            var block = NewBlock(StandardFormats.MonoFormat);
            var dest = new Dest();
            block.PanSection.AddPanningDest(dest);
            var stereo = StandardFormats.StereoFormat.FormatComponents;
            Assert.Equal(block.PanSection.GetPanGain(stereo[0], 0), block.PanSection.GetPanGain(stereo[1], 0), 6);
            int told = dest.GainsChanged;

            Knob(block, PanParameter.LeftRight).SetValue(RealValueEventArgs.GetRealValueEventArgs(-1));

            Assert.True(block.PanSection.GetPanGain(stereo[0], 0) > 0.99);
            Assert.Equal(0, block.PanSection.GetPanGain(stereo[1], 0), 6);
            Assert.True(dest.GainsChanged > told);
        }

        [Fact]
        public void WidthIsHeldWithinWhatThePanLeavesAndComesBackWhenCentred()
        {
            var block = NewBlock(StandardFormats.StereoFormat);
            // A pan function limits only while a destination uses it.
            block.PanSection.AddPanningDest(new Dest());
            var width = Knob(block, PanParameter.Width);
            var leftRight = Knob(block, PanParameter.LeftRight);

            leftRight.SetValue(RealValueEventArgs.GetRealValueEventArgs(-0.6));
            width.SetValue(RealValueEventArgs.GetRealValueEventArgs(100));
            Assert.Equal(40, width.CurrentRealValue.RealValue, 6);

            // Moving the pan back to the centre gives the width its asked-for value again.
            leftRight.SetValue(RealValueEventArgs.GetRealValueEventArgs(0));
            Assert.Equal(100, width.CurrentRealValue.RealValue, 6);
        }

        [Fact]
        public void ThetaModeHandsTheGainsToTheThetaPannerAndTellsTheDests()
        {
            var block = NewBlock(StandardFormats.MonoFormat, thetaPanner: true);
            var dest = new Dest();
            block.PanSection.AddPanningDest(dest);
            Assert.IsType<XyPanner>(block.PanSection.ActivePanner);
            int told = dest.GainsChanged;

            block.PanSection.GetPanThetaModeFunction().SetValue(BoolValueEventArgs.True);

            Assert.IsType<ThetaPanner>(block.PanSection.ActivePanner);
            Assert.Equal(told + 1, dest.GainsChanged);
        }

        [Fact]
        public void TheBlocksResetLeavesThePanningMode()
        {
            var block = NewBlock(StandardFormats.MonoFormat, thetaPanner: true);
            var thetaMode = block.PanSection.GetPanThetaModeFunction();
            var leftRight = Knob(block, PanParameter.LeftRight);
            thetaMode.SetValue(BoolValueEventArgs.True);
            leftRight.SetValue(RealValueEventArgs.GetRealValueEventArgs(0.5));

            var reset = block.AllGenericFunctions.OfType<ProcessingBlockResetGenericFunction>().Single();
            Assert.True(reset.DoUserAction(SwitchValueEventArgs.Press, out _));

            Assert.Equal(0, leftRight.CurrentRealValue.RealValue, 6);
            Assert.True(thetaMode.CurrentBoolValue.BoolValue);
        }
    }
}
