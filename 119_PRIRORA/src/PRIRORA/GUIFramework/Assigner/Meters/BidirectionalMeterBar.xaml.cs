/*
 * Shows one signed level as a bar split at its vertical middle: a positive level sets the upper
 * value and a negative one the lower value, each measured from half the bar height. A single
 * static timer, shared by every instance, drives the updates; each instance hooks its tick handler
 * while visible. On each tick the raw readings of the selected bar's entries become dB, the one
 * with the largest magnitude is kept, and UpdateMeterDisplay turns it into the two values. The bar
 * is chosen by BarNo from the SingleMeterBars list, and the control is hidden until both are
 * valid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    // Interaction logic for BidirectionalMeterBar.xaml
    internal partial class BidirectionalMeterBar : MeterBarControl
    {
        /// <summary>
        /// Created by the first instance and kept for the process, so every meter bar ticks at the
        /// same moment and interval.
        /// </summary>
        static private DispatcherTimer s_refreshTimer = null;

        public static readonly DependencyProperty BarNoProperty =
           DependencyProperty.Register("BarNo", typeof(int), typeof(BidirectionalMeterBar), new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        private int barIndex = -1;
        

        /// <summary>
        /// Null when the index is outside the copied list; a tick then treats the bar as silent and
        /// shows 0 dB.
        /// </summary>
        private PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (barIndex >= 0 && barIndex < meterBars.Count)
                {
                    return meterBars[barIndex];
                }
                return null;
            }
        }

        /// <summary>
        /// Copies the index and re-checks it against the list already set.
        /// </summary>
        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            BidirectionalMeterBar bidirectionalMeterBar = (BidirectionalMeterBar)source;
            
            // The field is updated before the list handler runs because that handler reads
            // barIndex, not the dependency property.
            bidirectionalMeterBar.barIndex = bidirectionalMeterBar.BarNo;
            OnSingleMeterBarsPropertyChanged(source, e);
        }

        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars", typeof(List<MeterFormatConverter.SingleMeterBarInfo>), typeof(BidirectionalMeterBar), new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        private List<MeterFormatConverter.SingleMeterBarInfo> meterBars = new List<MeterFormatConverter.SingleMeterBarInfo>();

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            BidirectionalMeterBar bidirectionalMeterBar = (BidirectionalMeterBar)source;
            // The bound list is copied into this private one, so later edits to the bound list are
            // only picked up when the property is set again.
            bidirectionalMeterBar.meterBars.Clear();
            if (bidirectionalMeterBar.SingleMeterBars == null)
            {
                bidirectionalMeterBar.Visibility = Visibility.Hidden;
                return;
            }
            bidirectionalMeterBar.meterBars.AddRange(bidirectionalMeterBar.SingleMeterBars.ToArray());
            // A valid list with an out-of-range index, such as the default -1, still hides the
            // control.
            if (bidirectionalMeterBar.barIndex < 0 || bidirectionalMeterBar.barIndex >= bidirectionalMeterBar.meterBars.Count)
            {
                bidirectionalMeterBar.Visibility = Visibility.Hidden;
                return;
            }
            bidirectionalMeterBar.meterDbValue = 0;
            bidirectionalMeterBar.UpdateMeterDisplay();
            bidirectionalMeterBar.Visibility = Visibility.Visible;
        }

        public List<MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<MeterFormatConverter.SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        public BidirectionalMeterBar()
        {
            InitializeComponent();

            if (s_refreshTimer == null)
            {
                // Send is the highest dispatcher priority, so ticks are handled ahead of normal UI
                // work.
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs);
                s_refreshTimer.IsEnabled = true;
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // halfBarHeight stays 0 until the first layout pass, so every drawn value is 0 before
            // then.
            halfBarHeight = barGrid.ActualHeight / 2;
            UpdateMeterDisplay();
        }

        private double displayType = (double)MeterDisplayType.BiDirectional;
        private double meterDbValue = 0;
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double meterval = 0;

            if (MeterInfo != null && IsVisible)
            {
                double rawMeterVal, dBVal;

                foreach (MeterEntry entry in MeterInfo.MeterEntries)
                {
                    rawMeterVal = MeterSlots.GetRawMeterValue(entry);
                    // A missing or non-positive reading gives 0 dB, the same as a reading of
                    // exactly 1, and both are drawn as the centred, empty state.
                    if (double.IsNaN(rawMeterVal) || rawMeterVal <= 0)
                    {
                        dBVal = 0.0;
                    }
                    else
                    {
                        // Amplitude to decibels, for example 0.5 gives about -6.02 dB and 2 gives
                        // about +6.02 dB.
                        dBVal = ((20) * Math.Log10(rawMeterVal));
                    }

                    // The sign of the strongest entry is kept, so entries of -12 dB and +3 dB give
                    // -12, and on equal magnitudes the earlier entry wins.
                    if (Math.Abs(meterval) < Math.Abs(dBVal))
                    {
                        meterval = dBVal;
                    }
                }
            }

            meterDbValue = meterval;
            UpdateMeterDisplay();
        }

        private const double INIT_DISPLAY_DB_VAL = 0.0f;
        private void UpdateMeterDisplay()
        {
            meterFill = MeterTableScale.GetMeterFill(meterDbValue, (MeterDisplayType)displayType);
            // The fill fraction is clamped to the half height. With halfBarHeight 50, a fill of
            // 0.3 gives 15 and then height ceil(35) = 35, and a fill of 1.4 is clipped to 50 and
            // gives height 0.
            double barFill = meterFill * halfBarHeight;
            if (barFill > halfBarHeight)
            {
                barFill = halfBarHeight;
            }
            if (barFill < 0)
            {
                barFill = 0;
            }

            double height = Math.Ceiling(halfBarHeight - barFill);

            // Exact zero sets both values to the half height and always forces a write.
            if (meterDbValue == 0)
            {
                upperBarValue = halfBarHeight;
                lowerBarValue = halfBarHeight;
                barsDirty = true;
            }
            else
            {
                // Positive levels set the upper value and negative ones the lower value, while the
                // other half is held at the half height.
                bool reverse = meterDbValue > 0;
                // Writes only when the height or the other half changes, which avoids re-rendering
                // on every tick.
                if (reverse && (height != upperBarValue || lowerBarValue != halfBarHeight))
                {
                    upperBarValue = height;
                    lowerBarValue = halfBarHeight;
                    barsDirty = true;
                }
                else if (!reverse && (height != lowerBarValue || upperBarValue != halfBarHeight))
                {
                    upperBarValue = halfBarHeight;
                    lowerBarValue = height;
                    barsDirty = true;
                }
            }

            // Both values are pushed together, so the two halves never show values from different
            // ticks.
            if (barsDirty)
            {
                actual.Value = upperBarValue;
                mask.Value = lowerBarValue;
                barsDirty = false;
            }
        }


        private double meterFill = INIT_DISPLAY_DB_VAL;
        private double halfBarHeight = INIT_DISPLAY_DB_VAL;
        private double upperBarValue = INIT_DISPLAY_DB_VAL;
        private double lowerBarValue = INIT_DISPLAY_DB_VAL;
        private bool barsDirty = false;
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                meterDbValue = INIT_DISPLAY_DB_VAL;
                UpdateMeterDisplay();
                // Removing before adding keeps one subscription per instance, even when Loaded and
                // a visibility change both fire.
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Unhooking drops the static timer's reference to this control, so a detached bar
                // no longer receives ticks.
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
            }
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                meterDbValue = INIT_DISPLAY_DB_VAL;
                UpdateMeterDisplay();
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
            else
            {
                // A hidden bar stops receiving ticks, and showing it again resets it to 0 dB
                // before it resubscribes.
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
                }
            }
        }
    }
}
