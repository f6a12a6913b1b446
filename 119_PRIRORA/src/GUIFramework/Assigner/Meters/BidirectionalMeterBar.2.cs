/*
 * Draws a centre-zero meter whose upper half fills for positive dB levels and whose lower half
 * fills for negative ones, using two mask bars that each cover half of barGrid. A static
 * DispatcherTimer is created by the first instance and drives the tick handler of every subscribed
 * instance. Each tick reads the raw values of the selected bar's meter entries, keeps the dB level
 * farthest from zero, and redraws. The entries to read come from SingleMeterBars indexed by BarNo,
 * and the control collapses itself when that lookup fails. Loading or becoming visible subscribes
 * the handler, and unloading or hiding unsubscribes it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.MeterSlotsLib;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for BidirectionalMeterBar.xaml
    /// </summary>
    // ReSharper disable once UnusedMember.Global
    // ReSharper disable once RedundantExtendsListEntry
    internal partial class BidirectionalMeterBar : MeterBarControl
    {
        #region Fields

        /// <summary>
        /// Copy of BarNo, written by OnBarNoPropertyChanged and read by MeterInfo; the default of
        /// -1 makes MeterInfo return null.
        /// </summary>
        private int barIndex;

        /// <summary>
        /// Private snapshot of SingleMeterBars, refilled on each change of that property, so edits
        /// made to the bound list afterwards are not seen until a different list is assigned.
        /// </summary>
        private readonly List<SingleMeterBarInfo> meterBars = new List<SingleMeterBarInfo>();

        /// <summary>
        /// 0 dB is both the reset value and the centre: samples that are NaN or not positive map to
        /// it, and UpdateDisplay masks both halves fully when the displayed value equals it.
        /// </summary>
        private const double INIT_DISPLAY_DB_VAL = 0d;

        private double displayDbValue = INIT_DISPLAY_DB_VAL;

        private double meterFill;
        private double fillHeight;
        /// <summary>
        /// Last mask heights written to upperBar and lowerBar; a larger value masks more of that
        /// half, so halfHeight means the half shows no fill.
        /// </summary>
        private double upperBarValue;

        private double lowerBarValue;
        /// <summary>
        /// Set whenever either stored mask height changes, so that UpdateDisplay writes both bars
        /// once and then clears it.
        /// </summary>
        private bool barValuesChanged;
        private readonly MeterDisplayType displayType = MeterDisplayType.k_MeterBrixWarning;

        /// <summary>
        /// Height of one half of barGrid, set on every render-size change; it stays 0 until the
        /// first one, so every computed height is 0 before layout.
        /// </summary>
        private double halfHeight;

        /// <summary>
        /// Shared by all instances; only the first constructor creates and starts it, and each
        /// instance attaches its own Tick handler.
        /// </summary>
        private static DispatcherTimer s_refreshTimer;

        #endregion

        #region Constructors

        public BidirectionalMeterBar()
        {
            InitializeComponent();
            if (s_refreshTimer == null)
            {
                // Send priority runs ticks ahead of normal dispatcher work; the interval comes
                // from METER_UPDATE_MS.
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSettings.METER_UPDATE_MS);
                s_refreshTimer.IsEnabled = true;
            }
        }

        #endregion


        #region Public MeterInfo

        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register("BarNo", typeof(int), typeof(BidirectionalMeterBar),
            new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (barIndex >= 0 && barIndex < meterBars.Count)
                    return meterBars[barIndex];
                return null;
            }
        }

        // ReSharper disable once UnusedParameter.Local
        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meter = (BidirectionalMeterBar)source;
            // Only the index is stored here; meterBars and Visibility are re-evaluated only when
            // SingleMeterBars changes, so visibility reflects the BarNo in effect at that moment.
            meter.barIndex = meter.BarNo;
        }

        public int BarNo
        {
            // ReSharper disable once ArrangeAccessorOwnerBody
            get { return (int)GetValue(BarNoProperty); }
            // ReSharper disable once ArrangeAccessorOwnerBody
            set { SetValue(BarNoProperty, value); }
        }

        #endregion
        #region Public SingleMeterBar

        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>), typeof(BidirectionalMeterBar),
            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        // ReSharper disable once UnusedParameter.Local
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meter = (BidirectionalMeterBar)source;

            // Cleared first so that a null list leaves no stale entry for MeterInfo to return.
            meter.meterBars.Clear();
            if (meter.SingleMeterBars == null)
            {
                meter.Visibility = Visibility.Collapsed;
                return;
            }


            meter.meterBars.AddRange(meter.SingleMeterBars.ToArray());
            // An index outside the new list collapses the control; with the default BarNo of -1
            // this holds for any list.
            if (meter.barIndex < 0 || meter.barIndex >= meter.meterBars.Count)
            {
                meter.Visibility = Visibility.Collapsed;
                return;
            }

            // Reset to the centre value so the first draw shows both halves fully masked until the
            // next tick.
            meter.displayDbValue = INIT_DISPLAY_DB_VAL;
            meter.UpdateDisplay();
            meter.Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            // ReSharper disable once ArrangeAccessorOwnerBody
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            // ReSharper disable once ArrangeAccessorOwnerBody
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        #endregion

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Recomputed before UpdateDisplay so the mask heights use the new size.
            halfHeight = barGrid.ActualHeight / 2;

            UpdateDisplay();
        }

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double maxLevel = INIT_DISPLAY_DB_VAL;
            // When nothing is selected or the control is hidden, maxLevel stays at 0 dB and the
            // bar is drawn at centre.
            if (MeterInfo != null && IsVisible)
            {
                foreach (var meterEntry in MeterInfo.MeterEntries)
                {
                    double rawLevel =
                        MeterSlots.GetRawMeterValue(meterEntry);

                    // 20·log10 converts amplitude to dB: a raw value of 0.5 gives about -6.02 dB,
                    // 2 gives about +6.02 dB, and 1 gives 0 dB, which draws the same as silence.
                    double levelDb;
                    if (double.IsNaN(rawLevel) || rawLevel <= 0)
                        levelDb = INIT_DISPLAY_DB_VAL;
                    else
                        levelDb = 20 * Math.Log10(rawLevel);

                    // Compares magnitudes, so the level farthest from 0 dB wins in either
                    // direction: entries at -9 dB and +3 dB yield -9 dB.
                    if (Math.Abs(maxLevel) < Math.Abs(levelDb))
                        maxLevel = levelDb;
                }
            }

            displayDbValue = maxLevel;

            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            // Fill from the scale for this display type, then scaled by halfHeight and clamped to
            // the range 0 to halfHeight.
            meterFill =
                MeterTableScale.GetMeterFill(displayDbValue, displayType);

            fillHeight = meterFill * halfHeight;

            if (fillHeight > halfHeight)
                fillHeight = halfHeight;
            if (fillHeight < 0)
                fillHeight = 0;

            // Mask height over the active half, rounded up: with halfHeight 50 and a fill of 0.3,
            // fillHeight is 15 and the mask is 35.
            double heightAdjust = Math.Ceiling(halfHeight - fillHeight);

            if (displayDbValue == INIT_DISPLAY_DB_VAL)
            {
                // At exactly 0 dB both halves are fully masked and rewritten on every call.
                upperBarValue = halfHeight;
                lowerBarValue = halfHeight;
                barValuesChanged = true;
            }
            else
            {
                bool forwardDirection = displayDbValue > INIT_DISPLAY_DB_VAL;
                // Only the half on the signal's side moves, and the other half is reset to full
                // mask. A change is written only when the rounded height differs from the last
                // one or the other half is not yet full.
                if (forwardDirection && (heightAdjust != upperBarValue || lowerBarValue != halfHeight))
                {
                    upperBarValue = heightAdjust;
                    lowerBarValue = halfHeight;
                    barValuesChanged = true;
                }
                else if (!forwardDirection && (heightAdjust != lowerBarValue || upperBarValue != halfHeight))
                {
                    upperBarValue = halfHeight;
                    lowerBarValue = heightAdjust;
                    barValuesChanged = true;
                }
            }
            // Both bars are written together, even when only one of the stored values moved.
            if (barValuesChanged)
            {
                upperBar.Value = upperBarValue;
                lowerBar.Value = lowerBarValue;
                barValuesChanged = false;
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                displayDbValue = INIT_DISPLAY_DB_VAL;
                UpdateDisplay();
                if (s_refreshTimer != null)
                {
                    // Removing before adding keeps at most one subscription of this handler when
                    // both this and OnVisibilityChanged run.
                    s_refreshTimer.Tick -= s_refreshTimer_Tick;
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            // Detaching stops ticks for this instance only; the shared timer keeps running for the
            // others.
            if (s_refreshTimer != null)
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                displayDbValue = INIT_DISPLAY_DB_VAL;
                UpdateDisplay();
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= s_refreshTimer_Tick;
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
            else if (s_refreshTimer != null)
            {
                // A hidden instance stops receiving ticks; becoming visible again resets it to 0
                // dB and resubscribes.
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }
    }
}
