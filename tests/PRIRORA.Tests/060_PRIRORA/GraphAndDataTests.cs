using System;
using System.Linq;
using System.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.DataProjection;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.DisplayUtils
{
    public class GraphAndDataTests
    {
        [Theory]
        [InlineData(DynTimePlotType.StartClosed, 0.0, 1.0)]
        [InlineData(DynTimePlotType.StartOpen, 1.0, 0.0)]
        public void The_envelope_rises_on_attack_unless_the_plot_starts_open(DynTimePlotType type, double start, double hold)
        {
            var graph = new DynTimeGraphCalc(10, type);
            var changes = 0;
            graph.GraphChanged += (s, e) => changes++;

            graph.SetTimes(1, 1, 1);

            var values = graph.GetPlotValueArray();
            Assert.Equal(1, changes);
            Assert.Equal(new[] { 3, 6, 9 }, new[] { graph.AttackPoint, graph.HoldPoint, graph.ReleasePoint });
            Assert.Equal(start, values[0], 6);
            Assert.Equal(hold, values[4], 6);
        }

        [Fact]
        public void Times_beyond_their_maximum_leave_the_envelope_as_it_was()
        {
            var graph = new DynTimeGraphCalc(10, DynTimePlotType.StartClosed);
            graph.SetTimes(1, 1, 1);

            graph.SetTimes(attackTime: 2);

            Assert.Equal(3, graph.AttackPoint);
        }

        [Fact]
        public void The_eq_curve_is_the_product_of_its_stages_in_dB()
        {
            var graph = new EQGraphCalc(20, 20000, 31);
            var flatTimesTwo = new EQGraphValueEventArgs.EQBiquadParams(0, 0, 0, 0, 2, -1);
            var half = new EQGraphValueEventArgs.EQBiquadParams(0, 0, 0, 0, 0.5, -1);

            graph.Update(new EQGraphValueEventArgs(new System.Collections.Generic.List<EQGraphValueEventArgs.EQBiquadParams> { flatTimesTwo, flatTimesTwo }, 48000, true));
            Assert.All(graph.GetPlotValueArray(), db => Assert.Equal(12.04, db, 2));

            graph.Update(new EQGraphValueEventArgs(new System.Collections.Generic.List<EQGraphValueEventArgs.EQBiquadParams> { flatTimesTwo, half }, 48000, true));
            Assert.All(graph.GetPlotValueArray(), db => Assert.Equal(0, db, 6));
            Assert.True(graph.GraphInCircuit());
            Assert.Equal(15, graph.GetPoint(632.46), 2);
        }

        [Fact]
        public void The_compressor_curve_follows_the_input_below_threshold_and_the_ratio_above_it()
        {
            var graph = new CompDynGraphCalc(61, 60);
            graph.SetValues(ratio: 4, makeupGain: 2, threshold: -20, knee: 0);

            var curve = graph.GetPlotValueArray();
            Assert.Equal(-28, curve[30], 6);          // -30 dB in: below threshold, makeup only
            Assert.Equal(-13, curve[60], 6);          // 0 dB in: -20 + 20/4 + 2
            Assert.Equal(-13, graph.CalculateOutputValueDb(60), 6);

            graph.SetValues(ratio: double.PositiveInfinity, makeupGain: 0);
            Assert.Equal(-20, graph.GetPlotValueArray()[55], 6);
        }

        [Fact]
        public void A_data_matrix_selects_rows_and_columns_by_axis_entry()
        {
            var x = new[] { new AxisEntry("a"), new AxisEntry("b") };
            var y = new[] { new AxisEntry("1"), new AxisEntry("2"), new AxisEntry("3") };
            var matrix = new DataMatrix(new[] { new object[] { 1, 2 }, new object[] { 3, 4 }, new object[] { 5, 6 } }, x, y);

            Assert.Equal(new object[] { 3, 4 }, matrix.SelectDataInRows(new[] { y[1], new AxisEntry("other") }).ToArray());
            Assert.Equal(new object[] { 2, 4, 6 }, matrix.SelectDataInColumns(new[] { x[1] }).ToArray());
            Assert.Throws<ArgumentException>(() => new DataMatrix(new[] { new object[] { 1, 2 } }, x, y));
        }

        [Fact]
        public void Tapping_twice_reports_the_interval_between_taps_clamped_to_the_tempo_range()
        {
            var timer = new TempoTapTimer();
            timer.HandlePrepareData(new RealPrepareEventArgs { ScaledMin = 400, ScaledMax = 2000 });

            Assert.Null(timer.TapInput());
            Thread.Sleep(150);
            var tempo = timer.TapInput();

            Assert.NotNull(tempo);
            Assert.Equal(400, tempo.RealValue);
        }
    }
}
