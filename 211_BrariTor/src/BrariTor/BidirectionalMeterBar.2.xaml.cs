/*
 * Drives a two-sided meter for one bar selected by BarNo from a shared SingleMeterBars list:
 * positive decibel levels move m_Mask and negative ones move m_Line, each over half the grid's
 * height. BarNo is a dependency property whose callback copies it into m_BarNo. Assigning
 * SingleMeterBars copies the list, then either hides the control or shows the selected bar at 0
 * dB. A static dispatcher timer shared by all instances calls each subscribed instance's tick. The
 * tick keeps the entry reading farthest from 0 dB, sign included, and passes it to DrawMeterBar,
 * which turns it into the two mask heights.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for BidirectionalMeterBar.xaml
    /// </summary>
    internal partial class BidirectionalMeterBar : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// timer to control the refresh rate of the meter value
        /// </summary>
        private static DispatcherTimer s_refreshTimer = null;
        /// <summary>
        /// The neutral level is 0 dB here, the resting point between the two directions, unlike a
        /// floor.
        /// </summary>
        private const double INIT_DISPLAY_DB_VAL = 0;
        private const MeterDisplayType DisplayType = MeterDisplayType.BIDIRECTIONAL;

        /// <summary>
        /// MeterInfo reads this index. It starts at 0 and changes only in OnBarNoPropertyChanged,
        /// so until BarNo is given a value other than its default of -1, the first bar is used.
        /// </summary>
        private int m_BarNo = 0;

        /// <summary>
        /// This holds half of gridMeterHolder's height, because each direction draws in its own
        /// half; a full-scale level fills at most m_Height pixels.
        /// </summary>
        private double m_Height;

        private double m_DisplayDB = 0;                     // display db
        private double m_Percentage;                        // percentage of current display to max
        private double m_MaskH;                             // value of the positive mask
        private double m_LineH;                             // value of the negative mask
        /// <summary>
        /// Set when either height differs and cleared right after both are written, so the two
        /// masks are always updated together.
        /// </summary>
        private bool m_IsHeightChange;                      // masks need to be redrawn

        private readonly List<SingleMeterBarInfo> m_SingleMeterBar = new List<SingleMeterBarInfo>();
        private readonly List<int> MeterIdxList = new List<int>();

        #region data structure

        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (this.m_BarNo >= 0 && this.m_BarNo < m_SingleMeterBar.Count)
                {
                    return m_SingleMeterBar[this.m_BarNo];
                }
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Construct
        /// </summary>
        public BidirectionalMeterBar()
        {
            InitializeComponent();

            // Set up timer to trigger update meter bar event
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(RegistryConverter.RefreshTime);
                s_refreshTimer.IsEnabled = true;
            }
        }
        #region Dependency properties


        public static readonly DependencyProperty BarNoProperty =
              DependencyProperty.Register("BarNo", typeof(int), typeof(BidirectionalMeterBar),
                            new UIPropertyMetadata(-1, OnBarNoPropertyChanged));
        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            BidirectionalMeterBar view = (BidirectionalMeterBar)source;
            // Only the field changes here. Visibility and the entry list are decided when
            // SingleMeterBars is assigned, so BarNo must be set first for the selection to apply
            // then. Later ticks read the new index through MeterInfo.
            view.m_BarNo = view.BarNo;
        }

        /// <summary>
        /// index number of the meter bar in SingleMeterBars
        /// </summary>
        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }
        

        public static readonly DependencyProperty SingleMeterBarsProperty =
                DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>),
                typeof(BidirectionalMeterBar), new PropertyMetadata(OnSingleMeterBarsPropertyChanged));
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            BidirectionalMeterBar view = (BidirectionalMeterBar)source;

            view.m_SingleMeterBar.Clear();
            if (view.SingleMeterBars == null)
            {
                view.Visibility = Visibility.Hidden;
                return;
            }

            // The items are copied into a private list, so later edits to the caller's list do not
            // change the selection. WPF raises this callback only when a different list reference
            // is assigned.
            view.m_SingleMeterBar.AddRange(view.SingleMeterBars.ToArray());
            if (view.m_BarNo < 0 || view.m_BarNo >= view.m_SingleMeterBar.Count)
            {
                view.Visibility = Visibility.Hidden;
                return;
            }

            if (view.MeterInfo != null)
            {
                view.MeterIdxList.Clear();
                foreach (MeterEntry entry in view.MeterInfo.MeterEntries)
                {
                    view.MeterIdxList.Add(entry.MeterNum);
                }
            }

            // 0 dB sets both halves to full mask height, the resting state with no level in either
            // direction.
            view.m_DisplayDB = 0;
            view.DrawMeterBar();

            view.Visibility = Visibility.Visible;
        }
        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }
        

        #endregion


        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Read after the base call so ActualHeight reflects the new layout; redrawing straight
            // away keeps the masks in step with the new size.
            this.m_Height = this.gridMeterHolder.ActualHeight/2;
            DrawMeterBar();
        }


        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // MarkPixels is paired with DisplayPixels in the finally block, so the pair stays
                // balanced even if a fetch throws.
                AnimationDataExtractor.MarkPixels("BidirectionalMeterBar.RefreshTimerTick");
                double displayDB = INIT_DISPLAY_DB_VAL;
                if (this.MeterInfo != null && this.IsVisible)
                {
                    foreach (MeterEntry entry in this.MeterInfo.MeterEntries)
                    {
                        double value = MeterCalculatorUtility.FetchProperty(entry.MeterNum, entry.MeterType);
                        double newDB;
                        // NaN and non-positive readings cannot go through Log10, so they count as
                        // 0 dB, which the magnitude test never prefers over a real reading.
                        if (Double.IsNaN(value) || value <= 0)
                        {
                            newDB = 0;
                        }
                        else
                        {
                            newDB = 20 * Math.Log10(value);
                        }
                        // This keeps the reading farthest from 0 dB with its sign: -12 and +6 give
                        // -12. On a tie the earlier entry stays, because the test is strictly
                        // less-than.
                        if (Math.Abs(displayDB) < Math.Abs(newDB)) displayDB = newDB;
                    }
                }

                this.m_DisplayDB = displayDB;
                DrawMeterBar();
            }
            finally
            {
                AnimationDataExtractor.DisplayPixels();
            }
        }


        private double _croppedVerticalHeight;
        private void DrawMeterBar()
        {
            m_Percentage = MeterDataConverter.ConvertDbToPercentage(this.m_DisplayDB, DisplayType);
            double displayHeight = m_Percentage*this.m_Height;
            // Clamped to 0..m_Height. With m_Height 100 and a fraction of 0.4, displayHeight is 40
            // and the cropped height is ceil(60) = 60.
            if (displayHeight > this.m_Height) displayHeight = this.m_Height;
            if (displayHeight < 0) displayHeight = 0;

            _croppedVerticalHeight = Math.Ceiling(this.m_Height - displayHeight);

            // An exact 0 dB resets both halves and forces a write on every call, even when nothing
            // has changed.
            if (this.m_DisplayDB == 0)
            {
                this.m_MaskH = this.m_Height;
                this.m_LineH = this.m_Height;
                this.m_IsHeightChange = true;
            }
            else
            {
                // Only the half matching the sign moves, and the other half is reset to full.
                // Nothing is redrawn unless the active half's value changes or the other half is
                // not yet full.
                bool cur = this.m_DisplayDB > 0;
                // Using the example above, a positive level sets m_MaskH to 60 and returns m_LineH
                // to 100. A negative level of the same size gives m_LineH 60 and m_MaskH 100.
                if (cur && (_croppedVerticalHeight != this.m_MaskH || this.m_LineH != this.m_Height)) // positive
                {
                    this.m_MaskH = _croppedVerticalHeight;
                    this.m_LineH = this.m_Height;
                    this.m_IsHeightChange = true;
                }
                else if (!cur && (_croppedVerticalHeight != this.m_LineH || this.m_MaskH != this.m_Height)) // negative
                {
                    this.m_MaskH = this.m_Height;
                    this.m_LineH = _croppedVerticalHeight;
                    this.m_IsHeightChange = true;
                }

            }

            // Both controls are written in one step and the flag is cleared, so the next call
            // writes only if a branch above sets it again.
            if (this.m_IsHeightChange)
            {
                this.m_Mask.Value = this.m_MaskH;
                this.m_Line.Value = this.m_LineH;
                this.m_IsHeightChange = false;
            }
        }
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible)
            {
                this.m_DisplayDB = 0;
                this.DrawMeterBar();

                if (s_refreshTimer != null)
                {
                    // Removing before adding leaves at most one subscription per instance, even
                    // when both the load and visibility handlers run. Removing a handler that is
                    // not attached does nothing, and delegates made from the same method and
                    // instance compare equal.
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
        }

        /// <summary>
        /// Unregister on refresh timer when GUI is unloaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Detaching the handler means the shared static timer no longer calls this control
                // and no longer holds a reference to it through the delegate.
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
            }
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Showing resets the bar to 0 dB, redraws it and attaches the tick once; hiding
            // detaches it, so hidden bars do no per-tick work.
            if (this.IsVisible)
            {
                this.m_DisplayDB = 0;
                this.DrawMeterBar();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
            else
            {
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
                }
            }
        }
    }
}
