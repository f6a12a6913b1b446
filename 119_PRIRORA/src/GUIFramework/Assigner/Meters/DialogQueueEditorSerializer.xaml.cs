/*
 * Draws a centre-zero meter bar that shows the strongest reading of a group of meter entries as a
 * fill growing up or down from the middle. A static DispatcherTimer, created by the first
 * instance, drives the bars: each bar hooks its Tick on load or when it becomes visible, and
 * unhooks on unload or when hidden. On each tick the raw readings are turned into decibels and the
 * one furthest from 0 dB is kept in displayDb. UpdateDisplay turns that value into the heights of
 * a top and a bottom mask, which cover the unfilled parts of the two halves. BarNo picks which
 * SingleMeterBarInfo of the SingleMeterBars list feeds the bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for BidirectionalMeterBar.xaml
    /// </summary>
    internal partial class BidirectionalMeterBar
    {
        #region private members

        private const double INIT_DISPLAY_DB_VAL = 0.0;

        /// <summary>
        /// Shared by all instances, so one tick updates every subscribed bar; it is created on the
        /// dispatcher of the thread that builds the first bar and is never stopped here.
        /// </summary>
        private static DispatcherTimer s_refreshTimer = null;

        private int barIndex;
        private readonly List<SingleMeterBarInfo> meterBarInfos = new List<SingleMeterBarInfo>();

        private readonly MeterDisplayType displayType = MeterDisplayType.IntegratedPower;

        private double meterFill;
        private double fillHeight;
        private double topMaskHeight;
        private double bottomMaskHeight;
        private bool maskHeightsChanged;
        private double halfHeight;

        #endregion

        public BidirectionalMeterBar()
        {
            InitializeComponent();

            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs);
                s_refreshTimer.IsEnabled = true;
            }
        }

        #region DependencyProperty handlers        

        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                // Returns null for the default BarNo of -1 or for an index past the list, and the
                // tick handler then treats the bar as having no readings.
                return ((barIndex >= 0) && (barIndex < meterBarInfos.Count)) ? meterBarInfos[barIndex] : null;
            }
        }

        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register("BarNo", typeof(int), typeof(BidirectionalMeterBar),
            new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            BidirectionalMeterBar meterBar = (BidirectionalMeterBar)source;

            // Only the index is stored; visibility and display are decided when SingleMeterBars
            // changes, so BarNo has to be set before the list for a valid index to show the bar.
            meterBar.barIndex = meterBar.BarNo;
        }

        public int BarNo
        {
            get
            {
                return (int)GetValue(BarNoProperty);
            }

            set
            {
                SetValue(BarNoProperty, value);
            }
        }

        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>), typeof(BidirectionalMeterBar),
            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            BidirectionalMeterBar meterBar = (BidirectionalMeterBar)source;

            //Initialize meterInfo block
            meterBar.meterBarInfos.Clear();
            if (meterBar.SingleMeterBars == null)
            {
                meterBar.Visibility = Visibility.Collapsed;
                return;
            }
            meterBar.meterBarInfos.AddRange(meterBar.SingleMeterBars.ToArray());

            // An index outside the copied list collapses the bar, e.g. BarNo 3 with a three-item
            // list.
            if ((meterBar.barIndex < 0) || (meterBar.barIndex >= meterBar.meterBarInfos.Count))
            {
                meterBar.Visibility = Visibility.Collapsed;
                return;
            }

            // On setting value in the first time (or whenever MeterInfo is changed),
            // the value restored is the initial value
            meterBar.displayDb = INIT_DISPLAY_DB_VAL;

            meterBar.UpdateDisplay();
            meterBar.Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get
            {
                return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty);
            }

            set
            {
                SetValue(SingleMeterBarsProperty, value);
            }
        }

        double displayDb;

        #endregion

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            halfHeight = meterGrid.ActualHeight / 2;
            UpdateDisplay();
        }

        void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double maxdB = 0;
            if ((MeterInfo != null) && (IsVisible))
            {
                //Loop through all meter entries and get single maximum reading
                foreach (MeterEntry meterEntry in MeterInfo.MeterEntries)
                {
                    double mRaw = MeterSlots.GetRawMeterValue(meterEntry);
                    double curdB;
                    // NaN or non-positive raw values have no logarithm and count as 0 dB.
                    if ((double.IsNaN(mRaw) || mRaw <= 0))
                    {
                        curdB = 0;
                    }
                    else
                    {
                        // Amplitude to decibels: a raw value of 2 gives about +6.02 dB, and 0.5
                        // gives about -6.02 dB.
                        curdB = 20 * Math.Log10(mRaw);
                    }

                    // Keeps the reading furthest from 0 dB in either direction; with readings of
                    // -6.02 dB and +3 dB the bar shows -6.02 dB.
                    if (Math.Abs(maxdB) < Math.Abs(curdB))
                        maxdB = curdB;
                }
            }

            // Update data binding and draw
            displayDb = maxdB;
            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            // The fill fraction is scaled to the half height and clamped to 0..halfHeight, so
            // out-of-range fractions give an empty or a full half.
            meterFill = MeterTableScale.GetMeterFill(displayDb, displayType);
            fillHeight = meterFill * halfHeight;
            if (fillHeight > halfHeight)
            {
                fillHeight = halfHeight;
            }
            if (fillHeight < 0.0)
            {
                fillHeight = 0.0;
            }

            // Height left uncovered by the fill, rounded up; e.g. halfHeight 100 and a fill
            // fraction of 0.3 give fillHeight 30 and a mask of 70. At exactly 0 dB both halves
            // stay fully masked.
            double topValueRounded = Math.Ceiling(halfHeight - fillHeight);
            if (displayDb == 0)
            {
                topMaskHeight = halfHeight;
                bottomMaskHeight = halfHeight;
                maskHeightsChanged = true;
            }
            else if (displayDb > 0)
            {
                // Positive levels uncover the top half from the centre upward: in the example
                // above the top mask becomes 70 while the bottom mask stays at 100.
                if ((topValueRounded != topMaskHeight) || (bottomMaskHeight != halfHeight))
                {
                    topMaskHeight = topValueRounded;
                    bottomMaskHeight = halfHeight;
                    maskHeightsChanged = true;
                }
            }
            else
            {
                // Negative levels mirror this in the bottom half, so the check compares against
                // bottomMaskHeight, the mask that takes the new value.
                if ((topValueRounded != bottomMaskHeight) || (topMaskHeight != halfHeight))
                {
                    topMaskHeight = halfHeight;
                    bottomMaskHeight = topValueRounded;
                    maskHeightsChanged = true;
                }
            }

            if (maskHeightsChanged == true)
            {                
                topMask.Value = topMaskHeight;
                bottomMask.Value = bottomMaskHeight;
                maskHeightsChanged = false;
            }
        }


        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // A bar that is hidden at load time does not subscribe here; OnVisibilityChanged
            // subscribes it once it becomes visible.
            if(IsVisible)
            {
                displayDb = 0;
                UpdateDisplay();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }

        /// <summary>
        /// Hiding a bar unhooks it from the shared timer. Showing it resets the display to 0 dB
        /// before hooking it again, so a hidden bar does no work per tick.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                displayDb = 0;
                UpdateDisplay();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }

                return;
            }

            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }
    }
}
