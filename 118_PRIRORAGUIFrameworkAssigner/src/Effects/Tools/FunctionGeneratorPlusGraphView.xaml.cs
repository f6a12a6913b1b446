/*
 * Positions fixed frequency-marker grids and gain-label text blocks over the graph area. The
 * placement follows the display range supplied by the view model's configurer. Each element is
 * paired with its value, and on construction, data-context change and resize every value is mapped
 * to a 0..1 proportion of the graph. Values outside that range collapse their element; values
 * inside set its margin. Frequency uses a logarithmic scale and gain a linear one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.UIFramework.Assigner.Effects.Tools;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.GUIFramework.Assigner.Effects.Tools
{
    /// <summary>
    ///     Interaction logic for FunctionGeneratorPlusGraphView.xaml
    /// </summary>
    public partial class FunctionGeneratorPlusGraphView
    {
        /// <summary>
        /// Pairs each marker grid with the frequency in Hz it marks.
        /// </summary>
        private readonly List<Tuple<Grid, double>> frequencyMarkers;

        /// <summary>
        /// Each gain value in dB appears twice, once for a label on the left and once for the
        /// right.
        /// </summary>
        private readonly List<Tuple<TextBlock, double>> gainLabels;

        public FunctionGeneratorPlusGraphView()
        {
            InitializeComponent();
            frequencyMarkers = new List<Tuple<Grid, double>>()
            {
                new Tuple<Grid, double>(Freq16HzMarker, 16),
                new Tuple<Grid, double>(Freq63HzMarker, 63),
                new Tuple<Grid, double>(Freq250HzMarker, 250),
                new Tuple<Grid, double>(Freq1kHzMarker, 1000),
                new Tuple<Grid, double>(Freq4kHzMarker, 4000),
                new Tuple<Grid, double>(Freq16kHzMarker, 16000)
            };

            gainLabels = new List<Tuple<TextBlock, double>>()
            {
                new Tuple<TextBlock, double>(LeftGain0Label, 0),
                new Tuple<TextBlock, double>(RightGain0Label, 0),
                new Tuple<TextBlock, double>(LeftGainMinus12Label, -12),
                new Tuple<TextBlock, double>(RightGainMinus12Label, -12),
                new Tuple<TextBlock, double>(LeftGainMinus24Label, -24),
                new Tuple<TextBlock, double>(RightGainMinus24Label, -24),
                new Tuple<TextBlock, double>(LeftGainMinus36Label, -36),
                new Tuple<TextBlock, double>(RightGainMinus36Label, -36),
                new Tuple<TextBlock, double>(LeftGainMinus48Label, -48),
                new Tuple<TextBlock, double>(RightGainMinus48Label, -48),
                new Tuple<TextBlock, double>(LeftGainMinus60Label, -60),
                new Tuple<TextBlock, double>(RightGainMinus60Label, -60),
                new Tuple<TextBlock, double>(LeftGainMinus72Label, -72),
                new Tuple<TextBlock, double>(RightGainMinus72Label, -72),
                new Tuple<TextBlock, double>(LeftGainMinus84Label, -84),
                new Tuple<TextBlock, double>(RightGainMinus84Label, -84),
                new Tuple<TextBlock, double>(LeftGainMinus96Label, -96),
                new Tuple<TextBlock, double>(RightGainMinus96Label, -96),
            };

            // The first update runs before layout, when ActualWidth and ActualHeight are still
            // zero, so the render-size override is what places the elements at their real
            // positions.
            DataContextChanged += OnDataContextChanged;
            UpdateFrequencyMarkers();
            UpdateGainLabels();
        }

        /// <summary>
        /// Null when the DataContext is not a FunctionGeneratorPlusGraphViewModel or it has no
        /// configurer.
        /// </summary>
        private IConfiguresFunctionGeneratorPlusGraphViewModel GraphConfigurer
        {
            get
            {
                var viewModel = DataContext as FunctionGeneratorPlusGraphViewModel;
                return viewModel?.Configurer;
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateFrequencyMarkers();
            UpdateGainLabels();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateFrequencyMarkers();
            UpdateGainLabels();
        }

        /// <summary>
        /// Logarithmic mapping log(f/min)/log(max/min) with both limits clamped to 1..24000 Hz,
        /// e.g. min 20 and max 20000 put 632 Hz at about 0.5. Without a configurer both limits are
        /// 1, so the denominator is log(1)=0 and every marker above 1 Hz maps to infinity and
        /// collapses.
        /// </summary>
        private double FrequencyToProportion(double frequencyHz)
        {
            double minFreqHz;
            double maxFreqHz;
            var configurer = GraphConfigurer;
            if (configurer == null)
            {
                minFreqHz = 1;
                maxFreqHz = 1;
            }
            else
            {
                minFreqHz = RangeLimitHelper.RangeLimit(configurer.MinGraphDisplayFreqHz, 1, 24000);
                maxFreqHz = RangeLimitHelper.RangeLimit(configurer.MaxGraphDisplayFreqHz, 1, 24000);
            }

            var proportion = Math.Log(frequencyHz / minFreqHz) / Math.Log(maxFreqHz / minFreqHz);
            return proportion;
        }

        private void UpdateFrequencyMarkers()
        {
            foreach (var marker in frequencyMarkers)
            {
                var proportion = FrequencyToProportion(marker.Item2);
                if (proportion >= 0 && proportion <= 1)
                {
                    marker.Item1.Visibility = Visibility.Visible;

                    // The right margin shrinks as the proportion grows, so 1 sits at the right
                    // edge, e.g. width 400 and proportion 0.25 give a margin of 300, rounded to
                    // whole pixels.
                    var rightMargin = Math.Round(GraphColumn.ActualWidth * (1 - proportion));
                    marker.Item1.Margin = new Thickness(0, 0, rightMargin, 0);
                }
                else
                {
                    marker.Item1.Visibility = Visibility.Collapsed;
                    marker.Item1.Margin = new Thickness(0);
                }
            }
        }

        /// <summary>
        /// Linear mapping within the configured gain range, e.g. min -96 and max 0 put -24 dB at
        /// 0.75. Without a configurer every label gets 0, which passes the range check, so all
        /// labels show at the bottom of the graph.
        /// </summary>
        private double GainToProportion(double gainDb)
        {
            var configurer = GraphConfigurer;
            var proportion = configurer != null
                ? (gainDb - configurer.MinGraphDisplayGainDb) / (configurer.MaxGraphDisplayGainDb - configurer.MinGraphDisplayGainDb)
                : 0;
            return proportion;
        }

        private void UpdateGainLabels()
        {
            foreach (var label in gainLabels)
            {
                var proportion = GainToProportion(label.Item2);
                if (proportion >= 0 && proportion <= 1)
                {
                    label.Item1.Visibility = Visibility.Visible;

                    // Offsets past the padding row, measures down from the graph top, and
                    // subtracts half the label height to centre the text on its gain line, e.g.
                    // padding 10, graph 300, proportion 0.75 and label 16 give 10+75-8=77.
                    var topMargin = TopPaddingRow.ActualHeight + GraphRow.ActualHeight * (1 - proportion) - label.Item1.ActualHeight * 0.5;
                    topMargin = Math.Round(topMargin);
                    label.Item1.Margin = new Thickness(0, topMargin, 0, 0);
                }
                else
                {
                    label.Item1.Visibility = Visibility.Collapsed;
                    label.Item1.Margin = new Thickness(0);
                }
            }
        }
    }
}
