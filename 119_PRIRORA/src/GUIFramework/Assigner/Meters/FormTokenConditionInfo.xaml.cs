using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.GUIFramework.Assigner.Meters;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;

namespace GUIFramework.Assigner.Meters
{
    //--------------------------------------------------------------------------
    // Class "BidirectionalMeterBar"
    //    Implements "MeterBarControl".
    //--------------------------------------------------------------------------
    internal partial class BidirectionalMeterBar : MeterBarControl
    {
        //----------------------------------------------------------------------
        //	Static Data
        //----------------------------------------------------------------------
        //	dispatcher timer that makes sure stuff's always synchronized
        static private DispatcherTimer s_refreshTimer = null;

        //----------------------------------------------------------------------
        //	Data
        //----------------------------------------------------------------------
        //	channel index of the bar we represent
        private Int32 barIndex;
        //	dB value shown when there is nothing to display
        private const double INIT_DISPLAY_DB_VAL = 0.0;
        //	dB value currently displayed
        private double displayDbValue;
        //	fill ratio of the meter
        private double meterFill;
        //	length of the meter, limited to 0..maxMeterLength
        private double meterLength;
        //	offsets of the right and left meter halves
        private double rightOffset;
        /// <summary>
        /// Both offsets equal maxMeterLength when a half is empty, so an offset of zero means a
        /// half is full.
        /// </summary>
        private double leftOffset;
        //	set when the meter halves must be redrawn
        private bool needsRedraw;
        //	maximum length of one meter half
        private double maxMeterLength;
        //	local copy of the SingleMeterBars
        private List<SingleMeterBarInfo> meterBars = new List<SingleMeterBarInfo>();
        //	scale used to convert dB to meter fill
        private MeterDisplayType meterDisplayType = MeterDisplayType.Bidirectional;

        //----------------------------------------------------------------------
        //	Dependency Properties
        //----------------------------------------------------------------------
        //	which bar (channel index, not bar index) we represent
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register("BarNo", typeof(Int32), typeof(BidirectionalMeterBar),
                new UIPropertyMetadata(-1, new PropertyChangedCallback(OnBarNoPropertyChanged)));

        //	SingleMeterBarInfo this control will represent
        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>), typeof(BidirectionalMeterBar),
                new PropertyMetadata(new PropertyChangedCallback(OnSingleMeterBarsPropertyChanged)));

        //----------------------------------------------------------------------
        //	Property MeterInfo: the entry of the bar we represent
        //----------------------------------------------------------------------
        private SingleMeterBarInfo MeterInfo
        {
            // Null when BarNo is unset (-1) or past the end of the copied list; callers must check
            // before use.
            get
            {
                if ((barIndex >= 0) && (barIndex < meterBars.Count))
                {
                    return meterBars[barIndex];
                }
                else
                {
                    return null;
                }
            }
        }

        //----------------------------------------------------------------------
        //	OnBarNoPropertyChanged:
        //		here we asign the Bar Id
        //----------------------------------------------------------------------
        private static void OnBarNoPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            // Only the plain field is updated; the meter is not redrawn until the bar list
            // changes, the size changes or the timer ticks.
            BidirectionalMeterBar myControl = (BidirectionalMeterBar)source;
            myControl.barIndex = myControl.BarNo;
        }

        //----------------------------------------------------------------------
        //	Property BarNo: #index of channel we should display
        //----------------------------------------------------------------------
        public Int32 BarNo
        {
            get { return (Int32)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        //----------------------------------------------------------------------
        //	OnSingleMeterBarsPropertyChanged:
        //		Copies the SingleMeterBar values and shows the control only
        //		if the bar we represent exists.
        //----------------------------------------------------------------------
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            // The list is copied, so later changes to the bound list are not seen until a new list
            // is assigned.
            BidirectionalMeterBar meterBarObject = (BidirectionalMeterBar)source;

            meterBarObject.meterBars.Clear();
            if (meterBarObject.SingleMeterBars == null)
            {
                meterBarObject.Visibility = Visibility.Collapsed;
                return;
            }

            // BarNo must already be set here, otherwise the control stays collapsed for this list.
            meterBarObject.meterBars.AddRange(meterBarObject.SingleMeterBars.ToArray());

            if ((meterBarObject.barIndex < 0) ||
                (meterBarObject.barIndex >= meterBarObject.meterBars.Count))
            {
                meterBarObject.Visibility = Visibility.Collapsed;
                return;
            }
            // A new list starts from the centre, with both halves empty.
            meterBarObject.displayDbValue = INIT_DISPLAY_DB_VAL;
            meterBarObject.UpdateMeter();
            meterBarObject.Visibility = Visibility.Visible;
        }

        //----------------------------------------------------------------------
        //	Property SingleMeterBars: the datum
        //----------------------------------------------------------------------
        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        //----------------------------------------------------------------------
        //	Constructor
        //----------------------------------------------------------------------
        public BidirectionalMeterBar()
        {
            InitializeComponent();

            // One timer is shared by all bars and is never stopped; each visible bar attaches its
            // own tick handler.
            if (s_refreshTimer == null)
            {
                // Send priority makes the ticks run ahead of normal dispatcher work, so all bars
                // refresh together.
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSettings.METER_UPDATE_MS);
                s_refreshTimer.IsEnabled = true;
            }
        }

        //----------------------------------------------------------------------
        //	OnRenderSizeChanged:
        //		Caches the maximum meter length and redraws the meter.
        //----------------------------------------------------------------------
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            //	cache max length; it is actually only 0.5f!
            maxMeterLength = uniformGridBothMeters.ActualHeight / 2;
            // Recomputes offsets against the new length so the bar keeps its proportion after a
            // resize.
            UpdateMeter();
        }

        //----------------------------------------------------------------------
        //	s_refreshTimer_Tick:
        //		Determine value to be drawn, then call UpdateMeter().
        //----------------------------------------------------------------------
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            // Starting at zero means a bar with no entries, or one that is hidden, shows as empty.
            double maxDbValue = INIT_DISPLAY_DB_VAL;

            if ((MeterInfo != null) && (IsVisible == true))
            {
                //	We apply the dB display here and keep the value with
                //	the larger magnitude. Code below is quite inefficient,
                //	as the stuff gets recalculated per-meter update.
                foreach (MeterEntry entry in MeterInfo.MeterEntries)
                {
                    double rawValue = MeterSlots.GetRawMeterValue(entry);
                    double dbValue;
                    // Zero, negative and NaN readings map to 0 dB, the same value as "nothing to
                    // show", which draws an empty bar instead of failing in Log10.
                    if (Double.IsNaN(rawValue) || (rawValue <= 0))
                    {
                        dbValue = 0.0f;
                    }
                    else
                    { 
                        // Amplitude to dB, for example 0.5 gives about -6.02 dB and 2.0 gives
                        // about +6.02 dB.
                        dbValue = 20.0 * Math.Log10(rawValue);
                    }
                    // The value with the larger magnitude wins whatever its sign, so -12 dB beats
                    // +6 dB and the bar grows to the negative side. On equal magnitudes the first
                    // entry is kept.
                    if (Math.Abs(maxDbValue) < Math.Abs(dbValue))
                    {
                        maxDbValue = dbValue;
                    }
                }
            }
            displayDbValue = maxDbValue;
            UpdateMeter();
        }

        //----------------------------------------------------------------------
        //	UpdateMeter:
        //		Note: Only update subvalues of the hulls if the main value
        //		did change within for "this" meter bar control.
        //----------------------------------------------------------------------
        private void UpdateMeter()
        {
            // The fill from the scale is clamped below, so values outside 0..1 cannot overrun the
            // half.
            meterFill = MeterTableScale.GetMeterFill(displayDbValue, meterDisplayType);

            meterLength = meterFill * maxMeterLength;
            if (meterLength > maxMeterLength) { meterLength = maxMeterLength; }
            if (meterLength < 0) { meterLength = 0; }
            // Rounded up to whole units, so tiny changes in fill do not cause a redraw. For
            // example, with max 50 and fill 0.33 the length is 16.5 and the offset is 34.
            double offset = Math.Ceiling(maxMeterLength - meterLength);

            // Exactly 0 dB clears both halves on every call, whatever the fill.
            if (displayDbValue == 0.0f)
            {
                rightOffset = maxMeterLength;
                leftOffset = maxMeterLength;
                needsRedraw = true;
            }
            else
            {
                bool isPositiveValue = displayDbValue > 0.0f;

                // Redraws only when the offset of the side being driven changes or the other half
                // is not yet cleared. The other half is reset at the same time, so a change of sign
                // always clears the opposite side.
                if ((isPositiveValue == true) &&
                    ((offset != rightOffset) || (leftOffset != maxMeterLength)))
                {
                    rightOffset = offset;
                    leftOffset = maxMeterLength;
                    needsRedraw = true;
                }
                else if ((isPositiveValue == false) &&
                         ((offset != leftOffset) || (rightOffset != maxMeterLength)))
                {
                    rightOffset = maxMeterLength;
                    leftOffset = offset;
                    needsRedraw = true;
                }
            }
            if (needsRedraw == true)
            {
                rightValue.Value = rightOffset;
                leftValue.Value = leftOffset;
                needsRedraw = false;
            }
        }

        // event handlers
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // Hidden bars attach no handler here; OnVisibilityChanged attaches one when they
            // become visible.
            if (IsVisible)
            {
                displayDbValue = INIT_DISPLAY_DB_VAL;
                UpdateMeter();
                if (s_refreshTimer != null)
                {
                    // A bar that is loaded while visible and then has its visibility change can
                    // attach a second handler, and the tick would then run twice per interval.
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
        }
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Removing a handler that is not attached has no effect, so repeated unloads are
                // harmless.
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
            }
        }
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                displayDbValue = INIT_DISPLAY_DB_VAL;
                UpdateMeter();
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
            else
            {
                // Detaching while hidden keeps hidden bars from doing the per-tick dB work.
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
                }
            }
        }
    }
}
