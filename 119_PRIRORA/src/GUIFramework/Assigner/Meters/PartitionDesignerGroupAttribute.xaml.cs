/*
 * Drives a centre-zero level bar in which one half shows positive dB readings and the other half
 * shows negative ones. All instances share one static DispatcherTimer, which the first constructor
 * creates. Each instance attaches its Tick handler when it is loaded or becomes visible, and
 * detaches it when it is unloaded or hidden. Each tick turns the raw values of the selected bar's
 * meter entries into one signed dB value, and UpdateMeter converts that value into heights for the
 * two masks. The SingleMeterBars and BarNo dependency properties choose the bar, and their
 * callbacks copy the values into private fields.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.WpfCustomControls;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    ///     BidirectionalMeterBar.xaml의 상호 작용 논리
    /// </summary>
    internal partial class BidirectionalMeterBar
    {
        #region Constructor and Variables

        /// <summary>
        /// Copy of BarNo that only OnBarNoPropertyChanged writes; it starts at 0 rather than the
        /// property default of -1, so it points at the first entry until BarNo is set to another
        /// value.
        /// </summary>
        private int barNo;
        private const double INIT_DISPLAY_DB_VAL = 0.0;

        /// <summary>
        /// Private snapshot of SingleMeterBars, refilled on each change of that property, so later
        /// edits to the bound list are not seen until the property is set again.
        /// </summary>
        private List<PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo> meterBarList =
            new List<PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo>();

        /// <summary>
        /// Signed dB value now shown; UpdateMeter treats exactly 0.0 as no signal and fully masks
        /// both halves.
        /// </summary>
        private double displayDbVal = INIT_DISPLAY_DB_VAL;
        private double meterFill;
        private double fillHeight;
        private double positiveMaskHeight;
        private double negativeMaskHeight;
        private bool maskChanged;
        /// <summary>
        /// Half of barGrid's height, the full travel of either half; it stays 0 until the first
        /// render size change, so every mask height computed before then is 0.
        /// </summary>
        private double halfHeight;
        private MeterDisplayType meterDisplayType = MeterDisplayType.RAW_ANALOG_VU_METER;

        private static DispatcherTimer s_refreshTimer = null;

        public BidirectionalMeterBar()
        {
            this.InitializeComponent();
            // Only the first instance creates and starts the shared timer; Send is the highest
            // dispatcher priority, so ticks run ahead of other queued work.
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = System.TimeSpan.FromMilliseconds(
                    MeterSettings.METER_UPDATE_MS);
                s_refreshTimer.IsEnabled = true;
            }
        }

        public static readonly DependencyProperty BarNoProperty =
          DependencyProperty.Register("BarNo", typeof(int), typeof(BidirectionalMeterBar),
              new UIPropertyMetadata(-1, new PropertyChangedCallback(OnBarNoPropertyChanged)));

        public static readonly DependencyProperty SingleMeterBarsProperty =
           DependencyProperty.Register(
            "SingleMeterBars",
            typeof(List<PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo>),
            typeof(BidirectionalMeterBar),
            new PropertyMetadata(new PropertyChangedCallback(OnSingleMeterBarsPropertyChanged)));

        /// <summary>
        /// Bar info for the current index, or null when the index falls outside the copied list, in
        /// which case each tick treats the bar as silent.
        /// </summary>
        private PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (this.barNo >= 0 && this.barNo < this.meterBarList.Count)
                {
                    return this.meterBarList[this.barNo];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Only copies the value into barNo and does not recheck visibility, so BarNo should be set
        /// before SingleMeterBars, whose callback does the range check.
        /// </summary>
        private static void OnBarNoPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            BidirectionalMeterBar control = (BidirectionalMeterBar)source;
            control.barNo = control.BarNo;
        }

        public int BarNo
        {
            set
            {
                this.SetValue(BarNoProperty, value);
            }
            get
            {
                return (int)(this.GetValue(BarNoProperty));
            }
        }

        /// <summary>
        /// A null list or an index outside the new list hides the control; otherwise the reading is
        /// reset and the masks are redrawn before the control is shown.
        /// </summary>
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source,
                                        DependencyPropertyChangedEventArgs e)
        {
            BidirectionalMeterBar controlView = (BidirectionalMeterBar)source;
            controlView.meterBarList.Clear();
            if (controlView.SingleMeterBars == null)
            {
                controlView.Visibility = Visibility.Hidden;
            }
            else
            {
                controlView.meterBarList.AddRange(controlView.SingleMeterBars.ToArray());
                if (controlView.barNo < 0 ||
                    controlView.barNo >= controlView.meterBarList.Count)
                {
                    controlView.Visibility = Visibility.Hidden;
                    return;
                }
                // Starting at 0 dB masks both halves, so a newly assigned bar does not show the
                // previous bar's reading.
                controlView.displayDbVal = INIT_DISPLAY_DB_VAL;
                controlView.UpdateMeter();
                controlView.Visibility = Visibility.Visible;
            }
        }

        public List<PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get
            {
                return (List<PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo>)this.GetValue(SingleMeterBarsProperty);
            }
            set
            {
                this.SetValue(SingleMeterBarsProperty, value);
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// The available travel changes with layout, so halfHeight is recomputed and the masks are
        /// redrawn at the new scale.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            this.halfHeight = this.barGrid.ActualHeight / 2;
            this.UpdateMeter();
        }

        /// <summary>
        /// Each entry's raw linear value becomes 20·log10(value) dB, and the value farthest from 0
        /// dB wins with its sign kept. For example, readings of 0.5 (≈ −6.02 dB) and 1.4 (≈ +2.92
        /// dB) give −6.02. With no bar info, or while hidden, the result stays 0 dB.
        /// </summary>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double maxDbVal = INIT_DISPLAY_DB_VAL;

            if (this.MeterInfo != null && this.IsVisible == true)
            {
                foreach (PRIRORA.NetworkTypes.MeterEntry meterEntry in this.MeterInfo.MeterEntries)
                {
                    double value = PRIRORA.MeterSlotsLib.MeterSlots.GetRawMeterValue(meterEntry);
                    double dBVal;

                    // Zero, negative and NaN readings cannot go through the logarithm, so they map
                    // to 0 dB, which UpdateMeter draws as empty.
                    if (Double.IsNaN(value) || value <= 0.0)
                    {
                        dBVal = 0.0;
                    }
                    else
                    {
                        dBVal = 20 * Math.Log10(value);
                    }
                    // Magnitudes are compared so that a strong negative reading can beat a weak
                    // positive one; on a tie the earlier entry is kept.
                    if (Math.Abs(maxDbVal) < Math.Abs(dBVal))
                    {
                        maxDbVal = dBVal;
                    }
                }
            }

            this.displayDbVal = maxDbVal;
            this.UpdateMeter();
        }
        #endregion

        #region Methods

        /// <summary>
        /// The VU-scale fill fraction is scaled to halfHeight, clamped to 0..halfHeight, and the
        /// mask covers the rest, rounded up. For example, halfHeight 50 and a fill of 0.4 give a
        /// fillHeight of 20 and a mask of ceil(30) = 30.
        /// </summary>
        private void UpdateMeter()
        {
            this.meterFill = MeterTableScale.GetMeterFill(displayDbVal, this.meterDisplayType);
            this.fillHeight = this.meterFill * this.halfHeight;
            if (fillHeight > this.halfHeight)
            {
                this.fillHeight = this.halfHeight;
            }
            if (fillHeight < 0.0)
            {
                this.fillHeight = 0;
            }

            double maskHeight = Math.Ceiling(halfHeight - this.fillHeight);

            // At exactly 0 dB both halves are fully masked, and the write is forced even when the
            // heights are unchanged.
            if (this.displayDbVal == 0.0)
            {
                this.positiveMaskHeight = halfHeight;
                this.negativeMaskHeight = halfHeight;
                this.maskChanged = true;
            }
            else
            {
                // Only the half that matches the sign gets the computed mask and the other half is
                // reset to fully masked; the change test looks only at that half's previous
                // height.
                bool isPositive = (this.displayDbVal > 0.0);

                if (isPositive == true && maskHeight != this.positiveMaskHeight)
                {
                    this.positiveMaskHeight = maskHeight;
                    this.negativeMaskHeight = halfHeight;
                    this.maskChanged = true;
                }
                else if (isPositive == false && maskHeight != this.negativeMaskHeight)
                {
                    this.positiveMaskHeight = halfHeight;
                    this.negativeMaskHeight = maskHeight;
                    this.maskChanged = true;
                }
            }

            if (this.maskChanged == true)
            {
                this.positiveMask.Value = this.positiveMaskHeight;
                this.negativeMask.Value = this.negativeMaskHeight;
                this.maskChanged = false;
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible == true)
            {
                this.displayDbVal = INIT_DISPLAY_DB_VAL;
                this.UpdateMeter();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // The newly built delegate still removes the earlier subscription, because
                // delegate equality compares target and method.
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
            }
        }

        /// <summary>
        /// Visibility decides whether the instance listens to the timer at all, so hidden bars do
        /// no per-tick work; becoming visible also resets the reading to 0 dB.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible == true)
            {
                this.displayDbVal = INIT_DISPLAY_DB_VAL;
                this.UpdateMeter();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
            else
            {
                // If hidden, remove the binding to the timer
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
                }
            }
        }
        #endregion
    }
}
