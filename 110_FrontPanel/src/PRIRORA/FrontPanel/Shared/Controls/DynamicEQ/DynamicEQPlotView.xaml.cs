/*
 * Places one draggable marker per dynamic EQ band over the plot and keeps the plot's horizontal dB
 * grid in step with whichever marker is pressed. Markers are rebuilt from the DynamicEQViewModel
 * when the data context changes, and each raises PressedMarkerDbRangeChanged. While a marker
 * reports a dB range, the view exposes a second four-entry grid for that range in the band's
 * colour and hides main-grid labels that would sit on it. With no marker pressed, the default grid
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PRIRORA.Effects.ViewModels.Dynamics.DynamicEQ;
using PRIRORA.NetworkTypes;
using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.PlotManipulation;

namespace PRIRORA.FrontPanel.Shared.Controls.DynamicEQ
{
    /// <summary>
    /// Interaction logic for DynamicEQPlotView.xaml
    /// </summary>
    public partial class DynamicEQPlotView : UserControl
    {
        public DynamicEQPlotView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            InitialiseMarkers();
        }

        /// <summary>
        /// Top of the plotted range; the default grid runs symmetrically from +36 to -36 dB.
        /// </summary>
        public const double MaxDbValue = 36.0;
        private const double GraphGridYValueResolution = 6.0;

        /// <summary>
        /// Built once; serves as the property default and is restored whenever no marker is
        /// pressed.
        /// </summary>
        private static readonly GraphGridValue[] s_defaultMainGraphGridYValues = CreateDefaultMainGraphGridYValues();

        /// <summary>
        /// Builds gridlines every 6 dB from +36 down to -36: (36 * 2 / 6) + 1 = 13 values (36, 30,
        /// ..., -36), each labelled and drawn. For each skip point, the nearest gridline loses its
        /// label if it lies within 0.3 * 6 = 1.8 dB. A skip point of 13 hides the 12 label, while
        /// 15 is 3 dB from both 12 and 18 and hides nothing. Lines stay drawn either way.
        /// </summary>
        private static GraphGridValue[] CreateDefaultMainGraphGridYValues(double[] skipPoints = null)
        {
            var graphGridValues =
                Enumerable.Range(0, (int)((MaxDbValue * 2.0 / GraphGridYValueResolution) + 1.0))
                          .Select(index => new GraphGridValue
                                           {
                                               Value = MaxDbValue - (index * GraphGridYValueResolution),
                                               ShowLabel = true,
                                               ShowLine = true
                                           })
                          .ToArray();

            if (skipPoints != null)
            {
                foreach (double skipPoint in skipPoints)
                {
                    // Find closest value
                    double minDifference = Math.Abs(graphGridValues[0].Value - skipPoint);
                    int closestIndex = 0;
                    for (int i = 1; i < graphGridValues.Length; i++)
                    {
                        double difference = Math.Abs(graphGridValues[i].Value - skipPoint);
                        // The strict comparison keeps the first of two equally close gridlines,
                        // which is the higher dB value.
                        if (difference < minDifference)
                        {
                            closestIndex = i;
                            minDifference = difference;
                        }
                    }

                    if (minDifference < GraphGridYValueResolution * 0.3)
                    {
                        graphGridValues[closestIndex].ShowLabel = false;
                    }
                }
            }

            return graphGridValues;
        }

        /// <summary>
        /// True while some band marker reports a pressed dB range.
        /// </summary>
        public static readonly DependencyProperty AnyBandParameterIsPressedProperty =
            DependencyProperty.Register(nameof(AnyBandParameterIsPressed), typeof(bool), typeof(DynamicEQPlotView), new PropertyMetadata(false));
        public bool AnyBandParameterIsPressed
        {
            get => (bool)GetValue(AnyBandParameterIsPressedProperty);
            set => SetValue(AnyBandParameterIsPressedProperty, value);
        }

        public static readonly DependencyProperty MainGraphGridYValuesProperty =
            DependencyProperty.Register(nameof(MainGraphGridYValues), typeof(GraphGridValue[]), typeof(DynamicEQPlotView),
                                        new PropertyMetadata(s_defaultMainGraphGridYValues));
        public GraphGridValue[] MainGraphGridYValues
        {
            get => (GraphGridValue[])GetValue(MainGraphGridYValuesProperty);
            set => SetValue(MainGraphGridYValuesProperty, value);
        }

        /// <summary>
        /// Null when no marker is pressed; otherwise four entries, of which only the two inner ones
        /// are labelled.
        /// </summary>
        public static readonly DependencyProperty PressedParameterGraphGridYValuesProperty =
            DependencyProperty.Register(nameof(PressedParameterGraphGridYValues), typeof(GraphGridValue[]), typeof(DynamicEQPlotView), new PropertyMetadata(null));
        public GraphGridValue[] PressedParameterGraphGridYValues
        {
            get => (GraphGridValue[])GetValue(PressedParameterGraphGridYValuesProperty);
            set => SetValue(PressedParameterGraphGridYValuesProperty, value);
        }

        public static readonly DependencyProperty PressedParameterGraphGridColourProperty =
            DependencyProperty.Register(nameof(PressedParameterGraphGridColour), typeof(LedColourType), typeof(DynamicEQPlotView),
                                        new PropertyMetadata(LedColourType.Off));
        public LedColourType PressedParameterGraphGridColour
        {
            get => (LedColourType)GetValue(PressedParameterGraphGridColourProperty);
            set => SetValue(PressedParameterGraphGridColourProperty, value);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            InitialiseMarkers();
        }

        private void InitialiseMarkers()
        {
            // Does nothing unless the data context is a DynamicEQViewModel; any existing markers
            // then stay in place.
            if (!(DataContext is DynamicEQViewModel viewModel))
            {
                return;
            }

            // Old markers are unhooked and removed before new ones are built, so repeated data
            // context changes do not pile up markers or handlers.
            if (m_bandPlotThumbs != null)
            { 
                foreach(DynamicEQBandEQController plotThumb in m_bandPlotThumbs)
                {
                    plotThumb.PressedMarkerDbRangeChanged -= OnBandPressedMarkerDbRangeChanged;
                    m_markerPlacementGrid.Children.Remove((UIElement) plotThumb);
                }
            }

            // DynamicEQ gets 4 bands, DynamicEQ_PLUG_IN 2 and any other effect type 1; Bands must
            // hold at least that many entries.
            int bandsCount = (viewModel.EffectType == EffectsRackType.DynamicEQ ? 4 : (viewModel.EffectType == EffectsRackType.DynamicEQ_PLUG_IN ? 2 : 1));
            for(int i=0; i<bandsCount; ++i)
            {
                var thumb = new DynamicEQBandEQController();
                // Each marker's data context is bound to its band view model, and its label to
                // that band's BandNum.
                thumb.SetBinding(DataContextProperty, new Binding {Source = viewModel.Bands[i]});
                thumb.SetBinding(PlotThumb.LabelProperty, new Binding {Source = viewModel.Bands[i], Path = new PropertyPath(nameof(DynamicEQBandViewModel.BandNum))});
                thumb.PressedMarkerDbRangeChanged += OnBandPressedMarkerDbRangeChanged;
                m_markerPlacementGrid.Children.Add(thumb);
            }

            // Collected from the grid rather than from the loop, so any other
            // DynamicEQBandEQController already in the grid is tracked too.
            m_bandPlotThumbs = m_markerPlacementGrid.Children.OfType<DynamicEQBandEQController>().ToArray();
        }

        private void OnBandPressedMarkerDbRangeChanged(object sender, System.EventArgs e)
        {
            // A sender that still reports a range is used. If the sender was released, another
            // marker still pressed is used instead, so releasing one marker while another is held
            // shows the held one's grid.
            DynamicEQBandEQController pressedMarker = (sender as DynamicEQBandEQController)?.PressedMarkerDbRange == null
                                                          ? m_bandPlotThumbs?.FirstOrDefault(thumb => thumb.PressedMarkerDbRange != null)
                                                          : (DynamicEQBandEQController)sender;
            if (pressedMarker == null)
            {
                AnyBandParameterIsPressed = false;
                PressedParameterGraphGridYValues = null;
                PressedParameterGraphGridColour = LedColourType.Off;
                MainGraphGridYValues = s_defaultMainGraphGridYValues;
                return;
            }

            // Entries 1 and 0 of the range become the two labelled inner lines; the outer entries
            // at +36 and -36 have neither label nor line.
            double[] dbRange = pressedMarker.PressedMarkerDbRange;
            AnyBandParameterIsPressed = true;
            PressedParameterGraphGridYValues = new []
                                               {
                                                   new GraphGridValue {Value = MaxDbValue, ShowLabel = false, ShowLine = false},
                                                   new GraphGridValue {Value = dbRange[1], ShowLabel = true},
                                                   new GraphGridValue {Value = dbRange[0], ShowLabel = true},
                                                   new GraphGridValue {Value = -MaxDbValue, ShowLabel = false, ShowLine = false}
                                               };
            // Falls back to Off when the marker's data context is not a band view model.
            PressedParameterGraphGridColour = (pressedMarker.DataContext as DynamicEQBandViewModel)?.BandColour ?? LedColourType.Off;
            // The range is passed as skip points, so main-grid labels within 1.8 dB of its ends
            // are hidden; e.g. a range of -11 to 13 hides the -12 and 12 labels.
            MainGraphGridYValues = CreateDefaultMainGraphGridYValues(dbRange);
        }

        private DynamicEQBandEQController[] m_bandPlotThumbs;
    }
}
