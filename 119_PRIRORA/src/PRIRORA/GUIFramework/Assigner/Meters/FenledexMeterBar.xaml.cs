/*
 * Draws one vertical level meter with a peak-hold marker for the entry at index BarNo of the
 * SingleMeterBars list. A static DispatcherTimer shared by all instances drives
 * s_refreshTimer_Tick. The tick reads every meter entry of the chosen bar through MeterSlots,
 * converts each reading to decibels, keeps the highest level and the highest peak, and calls
 * UpdateDisplay. UpdateDisplay turns those decibel values into fill fractions with MeterTableScale
 * and places bcoRect and peakLevelBar against the cached borderContainer height. Load, unload and
 * visibility changes attach or detach each instance's Tick handler, and FsMode switches the scale
 * type and its floor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.MeterSlotsLib;
using PRIRORA.DisplayUtils;
using System.Windows.Threading;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public partial class FenledexMeterBar : MeterBarControl
    {

        #region Member data
        
        /// <summary>
        /// Copy of BarNo kept by OnBarNoPropertyChanged. It starts at 0, not at the BarNo default
        /// of -1, because WPF does not run a change callback for a property's default value.
        /// </summary>
        private int m_barNo;
        /// <summary>
        /// Private copy of SingleMeterBars, refilled by OnSingleMeterBarsPropertyChanged, so items
        /// added to or removed from the bound list later do not reach the meter until the property
        /// is set again.
        /// </summary>
        private List<MeterFormatConverter.SingleMeterBarInfo> m_meterBarInfoList = new List<MeterFormatConverter.SingleMeterBarInfo>();

        /// <summary>
        /// Defines which direction relative to '0' that decibel scale goes (positive values)
        /// </summary>
        MeterDisplayType m_displayType = MeterDisplayType.Fenledex;

        /// <summary>
        /// Starting floors for the two modes; OnFsModeChanged picks one of them into m_floorDB.
        /// </summary>
        private const double INIT_DISPLAY_FENLEDEX_DB_VAL = 0;
        private const double INIT_DISPLAY_FS_DB_VAL = -120;

        private bool m_peakHold = true;
        /// <summary>
        /// Margins for peakLevelBar, of which only Bottom changes. Thickness is a struct, so
        /// ShowPeakHoldLevel edits this field and assigns it back to Margin for the change to take
        /// effect.
        /// </summary>
        Thickness m_borderMargins = new Thickness(2, 0, 2, 0);
        
        /// <summary>
        /// Lowest value the tick reports: NaN or non-positive readings use it, and the Math.Max
        /// calls in s_refreshTimer_Tick raise any lower dB value to it.
        /// </summary>
        private double m_floorDB = INIT_DISPLAY_FENLEDEX_DB_VAL;
        private double m_displayDB = INIT_DISPLAY_FENLEDEX_DB_VAL;

        private double m_peakDB;
        private double m_levelFill;
        private double m_bc_relPos;
        /// <summary>
        /// Height of borderContainer cached in OnRenderSizeChanged. It is 0 until the first layout,
        /// which puts both the level and the peak at the bottom.
        /// </summary>
        private double m_bcoRect_Height;
        /// <summary>
        /// Last value written to bcoRect.Value, so ShowLevel can skip the write when the rounded
        /// position has not changed.
        /// </summary>
        private double m_roundedBc_relPos;
        private bool m_fsMode;

        // timer to update display
        private static DispatcherTimer s_refreshTimer = null;

        #endregion
        // ===========================================================

        #region Construction

        public FenledexMeterBar()
        {
            InitializeComponent();

            // The timer is static, so every FenledexMeterBar shares one; only the first constructed
            // instance creates it, and later instances only add their own Tick handlers.
            if (s_refreshTimer == null)
            {
                // Send is the highest dispatcher priority, so ticks run ahead of other queued UI
                // work.
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);

                // MeterSettings.MeterUpdateMs is read only once, when the first bar is created;
                // later values do not change this interval.
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs);
                // The timer runs from here on, and its ticks do nothing until an instance attaches
                // a handler.
                s_refreshTimer.IsEnabled = true;
            }
        }

        #endregion
        // ===========================================================

        #region Dependancy properties

        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register("BarNo",
                                     typeof(int), typeof(FenledexMeterBar),
                                     new UIPropertyMetadata(-1, OnBarNoPropertyChanged));
        public static readonly DependencyProperty SingleMeterBarsProperty =
              DependencyProperty.Register("SingleMeterBars",
                  typeof(List<MeterFormatConverter.SingleMeterBarInfo>), typeof(FenledexMeterBar),
                  new PropertyMetadata(OnSingleMeterBarsPropertyChanged));
        public static readonly DependencyProperty PeakHoldVisibilityProperty =
        DependencyProperty.Register("PeakHoldVisibility", typeof(Visibility), typeof(FenledexMeterBar),
        new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

        public static readonly DependencyProperty FsModeProperty = 
            DependencyProperty.Register("FsMode", typeof(bool), typeof(FenledexMeterBar),
            new UIPropertyMetadata(false, OnFsModeChanged));

        /// <summary>
        /// Returns the entry for this bar, or null when m_barNo is outside the copied list, for
        /// example when the list is empty.
        /// </summary>
        private MeterFormatConverter.SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (m_barNo >= 0 && m_barNo < m_meterBarInfoList.Count)
                {
                    return m_meterBarInfoList[m_barNo];
                }
                return null;
            }
        }

        /// <summary>
        /// Caches the number and, when a list is already set, re-checks it so a bar number set
        /// after SingleMeterBars updates the visibility.
        /// </summary>
        private static void OnBarNoPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            FenledexMeterBar mb = (FenledexMeterBar)source;
            mb.m_barNo = mb.BarNo;
            if (null != mb.SingleMeterBars)
            {
                // The same event args are passed on; OnSingleMeterBarsPropertyChanged does not use
                // them and reads SingleMeterBars itself.
                OnSingleMeterBarsPropertyChanged(source, e);
            }
        }

        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            FenledexMeterBar mb = (FenledexMeterBar)source;
            // remove old items
            mb.m_meterBarInfoList.Clear();

            if (null == mb.SingleMeterBars)
            {
                mb.Visibility = Visibility.Collapsed;
                return;
            }

            mb.m_meterBarInfoList.AddRange(mb.SingleMeterBars.ToArray()); // copy contents.

            // A null list or a bar number outside the list hides the bar. For example, BarNo 3
            // with a two-entry list collapses it.
            if (mb.m_barNo < 0 || mb.m_barNo >= mb.m_meterBarInfoList.Count)
            {
                mb.Visibility = Visibility.Collapsed;
                return;
            }

            // Resets the level to the floor so the bar does not keep the old reading until the
            // next tick; m_peakDB is left as it was.
            mb.m_displayDB = mb.m_floorDB;
            mb.UpdateDisplay();
            mb.Visibility = Visibility.Visible;
        }

        public List<MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<MeterFormatConverter.SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        private static void OnPeakHoldVisibilityChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            FenledexMeterBar mb = (FenledexMeterBar)source;

            if (mb.PeakHoldVisibility == Visibility.Visible)
            {
                mb.m_peakHold = true;
            }
            else
            {
                mb.m_peakHold = false;
            }            
        }

        public Visibility PeakHoldVisibility
        {
            get { return (Visibility)GetValue(PeakHoldVisibilityProperty); }
            set { SetValue(PeakHoldVisibilityProperty, value); }
        }

        private static void OnFsModeChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            FenledexMeterBar mb = (FenledexMeterBar)source;
            mb.m_fsMode = mb.FsMode;
            // Full-scale readings are at or below 0 dB, so the scale runs negative with a floor of
            // -120; FENLEDEX readings run positive from a floor of 0.
            mb.m_displayType = mb.m_fsMode ? MeterDisplayType.FenledexFs :
                MeterDisplayType.Fenledex;
            mb.m_floorDB = mb.m_fsMode ? INIT_DISPLAY_FS_DB_VAL : INIT_DISPLAY_FENLEDEX_DB_VAL;
            // m_displayDB is not reset, so the old value is drawn on the new scale until the next
            // tick recomputes it against the new floor.
            mb.UpdateDisplay();
        }

        public bool FsMode
        {
            get { return (bool)GetValue(FsModeProperty); }
            set { SetValue(FsModeProperty, value); }
        }

        #endregion
        // ===========================================================

        #region Info

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The height is cached before UpdateDisplay so that both positions are recomputed for
            // the new size.
            m_bcoRect_Height = borderContainer.ActualHeight;
            UpdateDisplay();
        }

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            // Level and peak start at the floor, so with no entries, a null MeterInfo or a hidden
            // bar, the tick draws both at the bottom.
            double levelDB = m_floorDB;
            double peakDB = m_floorDB;
            if (MeterInfo != null && IsVisible)
            {
                foreach (var meterInfo in MeterInfo.MeterEntries)
                {
                    // Index 0 is the current reading and index 1 the peak reading; both are
                    // converted below with 20 * log10.
                    double[] rawAndPeakMeterVal = MeterSlots.GetRawAndPeakMeterValue(meterInfo);
                    double rawMeterVal;
                    // if the value is not a number or not positive, use the bottom of the scale
                    if (double.IsNaN(rawAndPeakMeterVal[0]) || rawAndPeakMeterVal[0] <= 0)
                    {
                        rawMeterVal = m_floorDB;
                    }
                    else
                    {
                        // Example: a reading of 0.5 gives about -6.02 dB and 10 gives 20 dB. In
                        // Fenledex mode the floor of 0 then keeps -6.02 out of the level through
                        // Math.Max.
                        rawMeterVal = 20 * Math.Log10(rawAndPeakMeterVal[0]);
                    }

                    double peakMeterVal;
                    // if the value is not a number or not positive, use the bottom of the scale
                    if (double.IsNaN(rawAndPeakMeterVal[1]) || rawAndPeakMeterVal[1] <= 0)
                    {
                        peakMeterVal = m_floorDB;
                    }
                    else
                    {
                        peakMeterVal = 20 * Math.Log10(rawAndPeakMeterVal[1]);
                    }                    

                    // With several entries, the bar shows the loudest level and the highest peak
                    // among them, each no lower than the floor.
                    levelDB = Math.Max(levelDB, rawMeterVal);
                    peakDB = Math.Max(peakDB, peakMeterVal);

                }
            }                        

            m_displayDB = levelDB;
            // The peak marker is never placed below the current level, even when the reported peak
            // is lower.
            m_peakDB = Math.Max(peakDB, m_displayDB);

            UpdateDisplay();
        }

        #endregion

        #region Peak Level

        private void ShowLevel()
        {
            // GetMeterFill turns a dB value into a fill fraction for the current scale type.
            // Multiplying by the cached height gives the filled height in pixels from the bottom.
            m_levelFill = MeterTableScale.GetMeterFill(m_displayDB, m_displayType, null);
            m_bc_relPos = m_levelFill * m_bcoRect_Height;

            // The filled height is clamped to between 0 and height - 1 pixels.
            if (m_bc_relPos > m_bcoRect_Height - 1)
                m_bc_relPos = m_bcoRect_Height - 1;
            
            if (m_bc_relPos < 0)
                m_bc_relPos = 0;
            

            // bcoRect.Value receives the unfilled distance from the top, rounded up. Example:
            // height 200 and fill 0.25 give 50 filled pixels and a value of 150, while a full fill
            // is clamped to 199 and gives 1.
            double roundedRelPos = Math.Ceiling(m_bcoRect_Height - m_bc_relPos);

            // Only a change in the rounded value is written, so ticks at a steady level do not
            // touch bcoRect.
            if (roundedRelPos != m_roundedBc_relPos)
            {
                m_roundedBc_relPos = roundedRelPos;
                bcoRect.Value = m_roundedBc_relPos;
            }
        }

        private void ShowPeakHoldLevel()
        {
            // With peak hold off, the marker's margin stays where it was last set.
            if (m_peakHold)
            {
                // The peak is set as a bottom margin one pixel below the fill height, for example
                // 99 for fill 0.5 on a 200-pixel bar. Only the lower end is clamped.
                double peakRelPos = MeterTableScale.GetMeterFill(m_peakDB, m_displayType, null) * m_bcoRect_Height - 1;

                if (peakRelPos < 0)
                    peakRelPos = 0;
                
                if (m_borderMargins.Bottom != peakRelPos)
                {
                    m_borderMargins.Bottom = peakRelPos;
                    peakLevelBar.Margin = m_borderMargins;
                }                
            }
        }

        private void UpdateDisplay()
        {
            // Level first, then peak; both read m_bcoRect_Height and m_displayType, and neither
            // depends on the other's result.
            ShowLevel();
            ShowPeakHoldLevel();
        }

        #endregion
        // ===========================================================

        #region Control events

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // A bar that is hidden at load gets no handler here; OnVisibilityChanged attaches one
            // when the bar becomes visible.
            if (IsVisible)
            {
                m_displayDB = m_floorDB;
                UpdateDisplay();

                // set up timer to update the display
                if (s_refreshTimer != null)
                {
                    // The handler is only added when the bar is visible at load.
                    // OnVisibilityChanged also adds it when the bar becomes visible, so any
                    // existing subscription is removed first and only one remains.
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Removing a handler that is not attached does nothing for a .NET event, so this
                // works whether or not the bar was subscribed.
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
            }
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // force call to update display  
                // normal timer event will not be fired until next time interval
                s_refreshTimer_Tick(sender, null);

                if (s_refreshTimer != null)
                {
                  s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
            else
            {
                if (s_refreshTimer != null)
                {
                    // A hidden bar detaches, so the shared timer stops reading meters for it.
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
                }
            }
        }

        #endregion
    }
}
