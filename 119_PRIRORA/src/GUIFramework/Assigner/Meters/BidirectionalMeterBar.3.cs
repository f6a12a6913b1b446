/*
 * Drives a meter bar that deflects up or down from its centre line according to the signed dB
 * level of a group of meter entries. All instances share one static dispatcher timer, and each
 * loaded, visible bar subscribes its own tick handler. On each tick the bar reads its entries' raw
 * values, keeps the dB figure farthest from zero and redraws. BarNo selects which element of the
 * SingleMeterBars list the bar shows. The two mask halves are written to inner_top and
 * inner_bottom only when their values change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

using PRIRORA.DisplayUtils;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;

namespace GUIFramework.Assigner.Meters
{
    internal partial class BidirectionalMeterBar : MeterBarControl
    {
        public BidirectionalMeterBar()
        {
            InitializeComponent();

            // single timer in container instead of one timer per usercontrol
	        if (s_refreshTimer == null)
	        {
                // The first instance constructed creates this timer, and the timer runs from then
                // on; instances only add and remove Tick handlers. Send is the highest dispatcher
                // priority, so ticks run ahead of other queued work.
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSettings.METER_UPDATE_MS);
                s_refreshTimer.IsEnabled = true;
	        }
        }

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var control = (BidirectionalMeterBar)source;

            // The index is copied into a plain field that MeterInfo and the SingleMeterBars change
            // handler read. The default of -1 keeps MeterInfo null until a bar number is set.
            control.barIndex = control.BarNo;
        }

        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register(
            "BarNo", typeof(int), typeof(BidirectionalMeterBar), new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        #region Bar No

        private MeterFormatConverter.SingleMeterBarInfo MeterInfo
        {
            get
            {
                // Any index outside the list, such as the default -1 or one past the end, yields
                // null, and the tick handler then shows a level of 0.
                if (barIndex >= 0 && barIndex < barInfos.Count)
                    return barInfos[barIndex];
                else
                    return null;
            }
        }

        private int barIndex;

        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register("SingleMeterBars", typeof(List<MeterFormatConverter.SingleMeterBarInfo>), typeof(BidirectionalMeterBar),
            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var control = (BidirectionalMeterBar)source;

            // assume that the data has only valid entries in the lists
            control.barInfos.Clear();

            if (control.SingleMeterBars == null)
            {
                control.Visibility = Visibility.Collapsed;
                return;
            }

            // The entries are copied into the control's own list, so later additions to or
            // removals from the bound list are not seen until the property is set again.
            control.barInfos.AddRange(control.SingleMeterBars.ToArray());

            // show nothing if input data not present
            if (control.barIndex < 0 || control.barIndex >= control.barInfos.Count)
            {
                control.Visibility = Visibility.Collapsed;
                return;
            }

            // A newly accepted list starts at the centre (0 dB), with both halves fully masked.
            control.displayLevel = 0;
            control.UpdateBarMask();

            // we might make it Hidden if no params given for this control... but who does that
            control.Visibility = Visibility.Visible;
        }

        public List<MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<MeterFormatConverter.SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        private readonly List<MeterFormatConverter.SingleMeterBarInfo> barInfos = new List<MeterFormatConverter.SingleMeterBarInfo>();

        #endregion

        #region Following methods are new for bar type controls

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Each half of the bar spans half the grid's height, and UpdateBarMask measures mask
            // lengths against this value.
            half_height = uniformGrid1.ActualHeight / 2;

            UpdateBarMask();
        }

        private static DispatcherTimer s_refreshTimer = null;

        private double displayLevel;

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double newMaskMeter = 0.0;

            if (MeterInfo != null && IsVisible)
            {
                foreach (MeterEntry meter in MeterInfo.MeterEntries)
                {
                    double meterRaw = MeterSlots.GetRawMeterValue(meter);

                    double meterDb;
                    // Silent, missing or NaN readings count as 0 dB, which means no deflection.
                    // For example, a raw value of 0.5 gives about -6.02 dB and 2.0 gives about
                    // +6.02 dB.
                    if (Double.IsNaN(meterRaw) || meterRaw <= 0.0)
                        meterDb = 0;
                    else
                        meterDb = 20 * Math.Log10(meterRaw);

                    // The sign is kept, so with readings of -6 and +3 dB the bar shows -6. With no
                    // entries, or with the bar hidden, the level stays 0.
                    if (Math.Abs(newMaskMeter) < Math.Abs(meterDb))
                        newMaskMeter = meterDb;
                }
            }

            displayLevel = newMaskMeter;

            UpdateBarMask();
        }

        private double meterFill;

        private double half_height;

        private double topValue;

        private double bottomValue;

        private bool valuesChanged;

        private MeterDisplayType meterDisplayType = MeterDisplayType.ANALOG;

        private void UpdateBarMask()
        {
            // create mask meter
            meterFill = MeterTableScale.GetMeterFill(displayLevel, meterDisplayType);
            // The fill fraction from the scale table is multiplied by half_height and then clamped
            // to 0..half_height. For example, half_height 50 and fill 0.3 give maskLength 15 and
            // rounded = ceil(50 - 15) = 35 for the half that moves.
            maskLength = meterFill * half_height;
            if (maskLength > half_height)
                maskLength = half_height;
            if (maskLength < 0)
                maskLength = 0;

            double rounded = Math.Ceiling(half_height - maskLength);

            // A level of exactly 0 dB masks both halves fully and always forces a write.
            if (displayLevel == 0.0)
            {
                topValue = half_height;
                bottomValue = half_height;
                valuesChanged = true;
            }
            else
            {
                bool isPositive = displayLevel > 0.0;

                // Only the half on the reading's side of the centre is moved. The other half is
                // reset to fully masked, and an unchanged value skips the write while the other
                // half is already full.
                if (isPositive && (rounded != topValue || bottomValue != half_height))
                {
                    topValue = rounded;
                    bottomValue = half_height;
                    valuesChanged = true;
                }
                else if (isPositive == false && (rounded != bottomValue || topValue != half_height))
                {
                    topValue = half_height;
                    bottomValue = rounded;
                    valuesChanged = true;
                }
            }

            // When nothing changed, inner_top and inner_bottom are left untouched. The flag is
            // cleared after each write, so the next call starts fresh.
            if (valuesChanged)
            {
                inner_top.Value = topValue;
                inner_bottom.Value = bottomValue;
                valuesChanged = false;
            }
        }

        private const double INIT_DISPLAY_DB_VAL = 0;

        private double maskLength;

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // add the timer handler
            if (IsVisible)
            {
                displayLevel = 0;
                UpdateBarMask();

	            if (s_refreshTimer != null)
	            {
					// Removing the handler before adding it keeps exactly one subscription even
					// when Loaded fires more than once. Removing a handler that is not attached
					// does nothing, and delegates to the same instance method compare equal.
					s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
					s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
	            }
            }
        }

        /// <summary>
        /// Detaching here matters because the static timer's event keeps a reference to this
        /// control for as long as the handler stays attached.
        /// </summary>
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            // remove the timer handler
            if (s_refreshTimer != null)
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding detaches the handler so hidden bars stop polling. Showing resets the bar to
            // the centre and reattaches the handler, just as OnLoad does.
            if (IsVisible)
            {
                displayLevel = 0;
                UpdateBarMask();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
            else
            {
                if (s_refreshTimer != null)
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
            }
        }

        #endregion
    }
}
