using System.Collections.Generic;
using PRIRORA.TalbeVik.GainMatrix;
using Xunit;

namespace PRIRORA.Tests.TalbeVik
{
    public class GainMatrixTests
    {
        /// <summary>The end of a layer chain: records the gains the layers before it hand on.</summary>
        private sealed class Sink : GainMatrixLayer
        {
            public readonly Dictionary<int, double> Gains = new Dictionary<int, double>();

            public Sink(int minX, int maxX) : base("sink", minX, maxX) { }

            protected override double GetGain(int outputX, int outputY) => GetPreviousLayerGain(outputX, outputY);

            protected override void PreviousLayerGainChanged(int inputX, int inputY) =>
                Gains[inputX] = GetPreviousLayerGain(inputX, inputY);
        }

        [Fact]
        public void FlattenedGainReachesTheEndOfTheChain()
        {
            var matrix = new MaskingGainLayer("matrix", 0, 2, 0, 1);
            var flat = new MatrixFlatteningLayer("flat", MatrixFlatteningLayer.FlatteningOrientation.TopDownThenLeftRight, 0, 2, 0, 1, 10);
            var sink = new Sink(10, 15);
            Assert.True(matrix.SetNextLayer(flat));
            Assert.True(flat.SetNextLayer(sink));

            matrix.SetGain(2, 1, 0.5);

            Assert.Equal(0.5, sink.Gains[15]);
        }

        [Fact]
        public void LeftRightFlatteningWalksAlongTheRowFirst()
        {
            var matrix = new MaskingGainLayer("matrix", 0, 2, 0, 1);
            var flat = new MatrixFlatteningLayer("flat", MatrixFlatteningLayer.FlatteningOrientation.LeftRightThenTopDown, 0, 2, 0, 1, 0);
            var sink = new Sink(0, 5);
            matrix.SetNextLayer(flat);
            flat.SetNextLayer(sink);

            matrix.SetGain(1, 1, 0.25);

            Assert.Equal(0.25, sink.Gains[4]);
        }

        [Fact]
        public void MaskHidesTheLayerBelowUntilCleared()
        {
            var mixer = new MaskingGainLayer("mixer", 0, 1, 0, 0);
            var mute = new MaskingGainLayer("mute", 0, 1, 0, 0);
            var sink = new Sink(0, 1);
            mixer.SetNextLayer(mute);
            mute.SetNextLayer(sink);
            mixer.SetGain(0, 0, 0.7);

            mute.SetGain(0, 0, 0.0);
            mixer.SetGain(0, 0, 0.9);
            Assert.Equal(0.0, sink.Gains[0]);

            mute.SetGain(0, 0, null);
            Assert.Equal(0.9, sink.Gains[0]);
        }

        [Fact]
        public void LayersWithMismatchedRangesAreNotJoined()
        {
            var matrix = new MaskingGainLayer("matrix", 0, 2, 0, 1);
            var sink = new Sink(0, 5);

            Assert.False(matrix.SetNextLayer(sink));
            matrix.SetGain(0, 0, 1.0);
            Assert.Empty(sink.Gains);
        }
    }
}
