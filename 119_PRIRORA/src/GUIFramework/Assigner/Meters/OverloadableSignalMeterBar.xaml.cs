#nullable disable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.UtilsLib.Ranges;
using Singleton = PRIRORA.UtilsLib.Singleton<PRIRORA.MeterSlotsLib.MeterSettings>;
using MeterSettings = PRIRORA.MeterSlotsLib.MeterSettings;
using MeterSlots = PRIRORA.MeterSlotsLib.MeterSlots;
using MeterDisplayType = PRIRORA.MeterSlotsLib.MeterDisplayType;
using MeterTableScale = PRIRORA.MeterSlotsLib.MeterTableScale;
using SingleMeterBarInfo = PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for OverloadableSignalMeterBar.xaml
    /// </summary>
    internal partial class OverloadableSignalMeterBar : MeterBarControl
    {
        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------
        #region Attributes

        /// <summary>
        /// The meter bar number that is associated with the metering details used to
        /// update this object.
        /// </summary>
        private int currBarNo;

        /// <summary>
        /// The meter levels currently being hosted.
        /// </summary>
        private readonly List<SingleMeterBarInfo> m_meterList = new List<SingleMeterBarInfo>();

        /// <summary>
        /// The raw-value clamp limits are the linear amplitudes of the scale's dB limits (dB/20 as
        /// a power of ten), so a raw value below the minimum maps to the bottom of the scale. For
        /// example, -60 dB gives 0.001.
        /// </summary>
        private readonly double m_minRawVal = Math.Pow(10.0, 0.05 * MeterTableScale.MinScaleVal(DisplayType));
        private readonly double m_maxRawVal = Math.Pow(10.0, 0.05 * MeterTableScale.MaxScaleVal(DisplayType));

        /// <summary>
        /// The rate-limited meter level, in dB, currently being displayed by this object.
        /// </summary>
        private double m_outputActiveDb = InitDisplayDbVal;

        /// <summary>
        /// The level, in dB, at which the 'peak hold' line is drawn.
        /// </summary>
        private double m_peakHoldDb = InitDisplayDbVal;

        private static DispatcherTimer s_refreshTimer;

        /// <summary>
        /// True iff, in any of the levels being displayed, at least one overload at or below
        /// 0 dB has been detected.
        /// </summary>
        private bool m_overload0dB;

        /// <summary>
        /// True iff, in any of the levels being displayed, at least one overload at or below
        /// 6 dB has been detected.
        /// </summary>
        private bool m_overload6dB;

        bool m_peakHoldVisible = true;

        /// <summary>
        /// A cached value of the previous tick count, which may be used to approximate a
        /// net time information between this tick and the previous tick.
        /// </summary>
        private long m_previousTickCount;

        /// <summary>
        /// A cached value of the most recent tick at which a '6 dB overload' indicator was
        /// last turned on.
        /// </summary>
        private long m_timeOfLastSixDbOverload;
        /// <summary>
        /// m_filledLength caches the last hidden length, so the rectangles are rewritten only when
        /// a whole pixel changes.
        /// </summary>
        double m_fillFraction, m_activeLength, m_filledLength;

        double m_totalLength, m_lowerLength, m_upperLength;
        /// <summary>
        /// Only Bottom changes; the left and right margins of 2 match the peak lines in the XAML.
        /// </summary>
        Thickness m_peakHoldMargin = new Thickness(2, 0, 2, 0);

        #endregion
        //////////////////////////////////////////////////////////////////////////////////////////

        public OverloadableSignalMeterBar()
        {
            InitializeComponent();

            //--------------------------------------------------------------------------------------
            // Setup the widget's timer ticker.
            //
            if( s_refreshTimer == null )
            {
                // Shared by every instance of this class, and separate from the timer used by
                // BiDirectionalMeterBar.
                s_refreshTimer = new DispatcherTimer
                    ( DispatcherPriority.Send )
                {
                    Interval = TimeSpan.FromMilliseconds( MeterSettings.MeterUpdateMs ),
                    IsEnabled = true
                };
            }
            //
            //--------------------------------------------------------------------------------------
        }

        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------
        #region BarNo

        /// <summary>
        /// Identifies the BarNo dependency property.
        /// </summary>
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register("BarNo", typeof(int), typeof(OverloadableSignalMeterBar),
                new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        /// <summary>
        /// Get the meter attributes associated with the current meter bar number.
        /// </summary>
        SingleMeterBarInfo MeterInfo
        {
            get
            {
                if( currBarNo >= 0 && currBarNo < m_meterList.Count )
                    return m_meterList[ currBarNo ];

                return null;
            }
        }

        /// <summary>
        /// Invoked when the BarNo dependency property has been changed.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnBarNoPropertyChanged( DependencyObject source, DependencyPropertyChangedEventArgs e )
        {
            var uc = (OverloadableSignalMeterBar)source;
            uc.currBarNo = uc.BarNo;
        }

        /// <summary>
        /// Identifies the meter bar number that is associated with the metering 
        /// details used to update this object.
        /// </summary>
        /// <seealso cref="SingleMeterBars"/>
        public int BarNo
        {
            get { return (int)GetValue( BarNoProperty ); }
            set { SetValue( BarNoProperty, value ); }
        }

        #endregion //BarNo
        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------

        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------
        #region SingleMeterBars

        /// <summary>
        /// Identifies the SingleMeterBars dependency property.
        /// </summary>
        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>), 
            typeof(OverloadableSignalMeterBar),
                new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        /// <summary>
        /// Invoked when the SingleMeterBars dependency property has been changed.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnSingleMeterBarsPropertyChanged( DependencyObject source, DependencyPropertyChangedEventArgs e )
        {
            var c = (OverloadableSignalMeterBar)source;

            c.m_meterList.Clear();

            if( c.SingleMeterBars == null )
            {
                c.Visibility = Visibility.Collapsed;
                return;
            }

            c.m_meterList.AddRange( c.SingleMeterBars.ToArray() );

            if( c.currBarNo < 0 || c.currBarNo >= c.m_meterList.Count )
            {
                c.Visibility = Visibility.Collapsed;
                return;
            }

            // The 6 dB hold timer is cleared; m_overload6dB is not, so a latched lamp stays lit
            // until the hold time runs out.
            c.m_timeOfLastSixDbOverload = 0;
            c.m_outputActiveDb = InitDisplayDbVal;
            c.Refresh();
            c.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The Metering Details instance being hosted.
        /// </summary>
        /// <seealso cref="BarNo"/>
        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue( SingleMeterBarsProperty ); }
            set { SetValue( SingleMeterBarsProperty, value ); }
        }

        #endregion //SingleMeterBars
        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------

        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------
        #region Overload0dB

        /// <summary>
        /// Identifies the Overload0dB dependency property.
        /// </summary>
        public static readonly DependencyProperty Overload0dBProperty =
            DependencyProperty.Register("Overload0dB", typeof(bool), typeof(OverloadableSignalMeterBar),
                new UIPropertyMetadata(false));

        /// <summary>
        /// True iff the 'Overload 0 dB' indicator is visible.
        /// </summary>
        /// <seealso cref="Overload6dB"/>
        /// <seealso cref="PeakHoldVisibility"/>
        public bool Overload0dB
        {
            // This is read-only from outside; its value is pushed from m_overload0dB on each
            // Refresh.
            get { return (bool)GetValue( Overload0dBProperty ); }
        }

        #endregion //Overload0dB
        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------

        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------
        #region Overload6dB

        /// <summary>
        /// Identifies the Overload6dB dependency property.
        /// </summary>
        public static readonly DependencyProperty Overload6dBProperty =
            DependencyProperty.Register("Overload6dB", typeof(bool), typeof(OverloadableSignalMeterBar),
                new UIPropertyMetadata(false));

        /// <summary>
        /// True iff the 'Overload 6 dB' indicator is visible.
        /// </summary>
        /// <seealso cref="Overload0dB"/>
        /// <seealso cref="PeakHoldVisibility"/>
        public bool Overload6dB
        {
            get { return (bool)GetValue( Overload6dBProperty ); }
        }

        #endregion //Overload6dB
        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------

        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------
        #region PeakHoldVisibility

        /// <summary>
        /// Identifies the PeakHoldVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register("PeakHoldVisibility", typeof(Visibility), typeof(OverloadableSignalMeterBar),
                new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

        /// <summary>
        /// Invoked when the PeakHoldVisibility dependency property has been changed.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnPeakHoldVisibilityChanged( DependencyObject source, DependencyPropertyChangedEventArgs e )
        {
            var uc = (OverloadableSignalMeterBar)source;
            // Cached as a bool so that Refresh avoids reading a dependency property on every tick.
            uc.m_peakHoldVisible = (uc.PeakHoldVisibility == Visibility.Visible);
        }

        /// <summary>
        /// Identifies whether or not the 'peak hold' line is visible.
        /// </summary>
        /// <seealso cref="Overload0dB"/>
        /// <seealso cref="Overload6dB"/>
        public Visibility PeakHoldVisibility
        {
            get { return (Visibility)GetValue( PeakHoldVisibilityProperty ); }
            set { SetValue( PeakHoldVisibilityProperty, value ); }
        }

        #endregion //PeakHoldVisibility
        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------

        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------
        #region Class - specific non-bindable &/or private properties

        private const MeterDisplayType DisplayType = MeterDisplayType.Logarithmic;

        /// <summary>
        /// The meter level, in dB, which indicates the normal, initial state of this object.
        /// </summary>
        private const double InitDisplayDbVal = -43.0;

        #endregion
        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------

        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------
        #region Event Handling

        /// <summary>
        /// Method that gets called when the size of the element changes.
        /// </summary>
        /// <param name="sizeInfo"></param>
        protected override void OnRenderSizeChanged( SizeChangedInfo sizeInfo )
        {
            base.OnRenderSizeChanged( sizeInfo );

            // total length available for the level control.
            m_lowerLength = lowerArea.ActualHeight;
            m_upperLength = upperArea.ActualHeight;

            // ...+ length of the filled part of the bar.
            m_totalLength = m_lowerLength + m_upperLength;

            Refresh();
        }

        /// <summary>
        /// Refresh meter display
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void s_refreshTimer_Tick( object sender, EventArgs e )
        {
            // Levels start at the -43 dB floor, so with no entries or no meter info the bar decays
            // toward the floor.
            var dispDbVal = InitDisplayDbVal;
            var previousAnalogDb = InitDisplayDbVal;

            if( MeterInfo != null && this.IsVisible )
            {
                // determine the level to be displayed by looking for the peak level among
                // all the levels associated with this meter bar display.  if all levels
                // for this meter are 0, the level passed to refresh will be 0 (or "-inf" dB).

                m_overload0dB = false;

                foreach( var me in MeterInfo.MeterEntries )
                {
                    var meterVals = MeterSlots.GetRawAndPeakMeterValue( me );
                    double tmpDbVal;

                    // Silence or invalid readings fall to the floor instead of to -infinity from
                    // the log.
                    if( Double.IsNaN( meterVals[ 0 ] ) || meterVals[ 0 ] <= 0 )
                    {
                        tmpDbVal = InitDisplayDbVal;
                    }
                    else
                    {
                        // The level is clamped to the scale range before the log, so the target
                        // never goes past the scale. The peak value below is not clamped.
                        tmpDbVal = 20.0 * Math.Log10
                                              ( RangeLimitHelper.RangeLimit( meterVals[ 0 ], m_minRawVal, m_maxRawVal ) );
                    }

                    double peakHoldDbVal;
                    if( Double.IsNaN( meterVals[ 1 ] ) || meterVals[ 1 ] <= 0 )
                    {
                        peakHoldDbVal = InitDisplayDbVal;
                    }
                    else
                    {
                        peakHoldDbVal = 20.0 * Math.Log10( meterVals[ 1 ] );
                    }

                    dispDbVal = Math.Max( dispDbVal, tmpDbVal );

                    previousAnalogDb = Math.Max( previousAnalogDb, peakHoldDbVal );

                    // The 0 dB lamp is true for this tick if any entry reports an overload; once
                    // it is set, the others are not queried.
                    if( m_overload0dB == false )
                    {
                        m_overload0dB = MeterSlots.GetMeterOverload( me );
                    }
                }
            }

            //--------------------------------------------------------------------------------------
            // compute the function: Math.Min(maxInputDeltaDb, breathingRate(inputDbLevel) * dT)
            // where maxInputDeltaDb is the value that, when multiplied by the tick interval, 
            // provides the largest magnitude of a change that may be applied to the m_outputActiveDb
            // by this function...and the breathingRate() function is a non-linear function provided
            // by the MeterTableScale.GetScaledDeltaDb function.
            //
            //  [ calling this function to update the level being displayed on the meter programs
            //    its attackiness or decayiness, based upon tick interval: ]
            //
            //--------------------------------------------------------------------------------------

            var currTickCount = Stopwatch.GetTimestamp();
            // compute a delta time since the last tick, in seconds.
            var deltaTimeSec = (1.0 * (currTickCount - m_previousTickCount)) / Stopwatch.Frequency;
            // This is saved every tick, even when hidden, so the next time step measures from this
            // tick.
            m_previousTickCount = currTickCount; // so we don't forget

            // Equality counts as rising, so a steady level uses the attack rate, which is then
            // limited to a change of zero.
            var flagAsRisingEdge = dispDbVal >= m_outputActiveDb;

            // compute the maximum applicable change in the meter level based on
            // whether it needs to go up or needs to drop back down (aka: an attack
            // vs. decay)

            var deltaDbPerSec = MeterTableScale.GetScaledDeltaDb( flagAsRisingEdge, m_outputActiveDb, DisplayType );

            // scale the computed dB deltaValue by the correct amount of time that has elapsed...
            deltaDbPerSec = deltaDbPerSec * deltaTimeSec;

            // correct level change deltaValue if it doesn't apply in the correct up/down sense...
            if( flagAsRisingEdge )
            {
                // The step is limited to the gap so the displayed level never overshoots the
                // target, in either direction.
                deltaDbPerSec = Math.Min( deltaDbPerSec, (dispDbVal - m_outputActiveDb) );
            }
            else // meter is dropping back down to the correct level
            {
                deltaDbPerSec = Math.Max( deltaDbPerSec, (dispDbVal - m_outputActiveDb) );
            }

            //--------------------------------------------------------------------------------------

            // update the meter active level...(below, the peak hold level is the
            // more active of either the rate-limited m_outputActiveDb or the
            // peak level.)
            m_outputActiveDb += deltaDbPerSec;

            // issue was reported that meters become 'stuck'
            previousAnalogDb = Math.Max(previousAnalogDb, m_outputActiveDb);

            // The peak line is never drawn below the displayed bar, since it is at least
            // m_outputActiveDb.
            m_peakHoldDb = previousAnalogDb;

            // determine whether the +6 dB overload indicator should be latched...
            if( dispDbVal >= 6.0 )
            {
                m_overload6dB = true;
                m_timeOfLastSixDbOverload = currTickCount;
            }
            else if( m_overload6dB ) // clear the latch?
            {
                // see bug 85506 - dB bounce back when resetting clipping
                var isInfinity = (Singleton.Instance.OverloadHoldDuration == 61.0);
                // A setting of 61 is treated as "hold forever": Int32.MaxValue seconds never runs
                // out in practice.
                var hldDur = (isInfinity ? Int32.MaxValue : Singleton.Instance.OverloadHoldDuration);
                // For example, a setting of 2 clears the lamp once more than 2 × Frequency ticks
                // have passed with no new crossing.
                if( currTickCount - m_timeOfLastSixDbOverload > Stopwatch.Frequency * hldDur )
                {
                    m_overload6dB = false;
                }
            }

            Refresh();
        }

        /// <summary>
        /// Update the height of the main 'colored' part of the meter bar display.
        /// </summary>
        private void UpdateLevelDisplay()
        {
            //----------------------------------------------------------------------------------
            // calc the fraction of the bounds rect that will be filled based upon
            // the level in dB to display.

            m_fillFraction = MeterTableScale.GetMeterFill( m_outputActiveDb, DisplayType );

            // physical pixel length of the level indicator
            m_activeLength = m_fillFraction * m_totalLength;

            // enforce reasonable value for the active length
            if( m_activeLength > m_totalLength - 1 )
                m_activeLength = m_totalLength - 1;
            if( m_activeLength < 0 )
                m_activeLength = 0;

            // The hidden length is rounded up to whole pixels; for example, 120.4 of 200 active
            // gives a hidden length of 80.
            double filledLength = Math.Ceiling( m_totalLength - m_activeLength );

            if( filledLength != m_filledLength )
            {
                m_filledLength = filledLength;

                // The hidden length covers the upper area first and the rest covers the lower
                // area; the overload rows in between are not counted.
                if( m_filledLength > m_upperLength )
                {
                    upperRect.Value = m_upperLength;
                    lowerRect.Value = (m_filledLength - m_upperLength);
                }
                else
                {
                    upperRect.Value = m_filledLength;
                    lowerRect.Value = 0;
                }
            }
            //----------------------------------------------------------------------------------
        }

        /// <summary>
        /// Update the display of the meter's 'peak hold' line.
        /// </summary>
        private void UpdatePeakHoldLine()
        {
            if( m_peakHoldVisible )
            {
                // The line sits 1 pixel below the fill top, and its margin is measured from the
                // bottom of whichever area it is in.
                double dy = MeterTableScale.GetMeterFill( m_peakHoldDb, DisplayType ) * m_totalLength - 1;
                if( dy < 0 )
                    dy = 0;

                // smallest value of 'dy' corresponds to the smallest level in dB ...
                if( dy <= m_lowerLength - 1 )
                {
                    // The line only changes when the margin differs; a change from one area to the
                    // other with the same margin value leaves the old line showing.
                    if( m_peakHoldMargin.Bottom != dy )
                    {
                        upperPeakLine.Opacity = 0;
                        lowerPeakLine.Opacity = 1;
                        m_peakHoldMargin.Bottom = dy;
                        lowerPeakLine.Margin = m_peakHoldMargin;
                    }
                }
                else // greater values of 'dy' fall into the upper part of the meter
                {
                    if( m_peakHoldMargin.Bottom != dy - m_lowerLength )
                    {
                        upperPeakLine.Opacity = 1;
                        lowerPeakLine.Opacity = 0;
                        m_peakHoldMargin.Bottom = dy - m_lowerLength;
                        upperPeakLine.Margin = m_peakHoldMargin;
                    }
                }
            }
        }

        /// <summary>
        /// Update the now-overloading and have-overloaded indicators
        /// </summary>
        private void UpdateOverloadIndicators()
        {
            // see bug 83770 and bug 84836

            // verify that overload indicator is in the correct state
            if( m_overload0dB )
            {
                if( overload0dBRect.Visibility != Visibility.Visible )
                {
                    overload0dBRect.Visibility = Visibility.Visible;
                    overload0dBLine.Visibility = Visibility.Visible;
                }
            }
            else if( overload0dBRect.Visibility != Visibility.Hidden )
            {
                overload0dBRect.Visibility = Visibility.Hidden;
                overload0dBLine.Visibility = Visibility.Hidden;
            }

            // Set on every tick; WPF raises a change only when the value actually changes.
            SetValue( Overload0dBProperty, m_overload0dB );

            // <-- double notifies on each set

            // verify that overload hold state is in the correct state
            if( m_overload6dB )
            {
                if( overload6dBRect.Visibility != Visibility.Visible )
                {
                    overload6dBRect.Visibility = Visibility.Visible;
                    overload6dBLine.Visibility = Visibility.Visible;
                }
            }
            else if( overload6dBRect.Visibility != Visibility.Hidden )
            {
                overload6dBRect.Visibility = Visibility.Hidden;
                overload6dBLine.Visibility = Visibility.Hidden;
            }

            SetValue( Overload6dBProperty, m_overload6dB );

            // <--double notifies on each set
        }

        /// <summary>
        /// notification to refresh the display in response to new metering info.
        /// </summary>
        private void Refresh()
        {
            // Order matters here only for the cached fields; each step reads state that was set by
            // the tick.
            UpdateLevelDisplay(); // <-- update the 'colored' part of the meter display
            UpdatePeakHoldLine(); // <-- update the meter bar's 'peak hold' line display
            UpdateOverloadIndicators(); // <-- update overload and overload indicator display
        }

        #endregion
        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------

        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------
        #region Load/Unload

        private void OnLoad( object sender, RoutedEventArgs e )
        {
            if( this.IsVisible )
            {
                // restore the rectangles to the normalized, non-visible, not-overloaded
                // initial state
                m_outputActiveDb = InitDisplayDbVal;
                m_peakHoldDb = InitDisplayDbVal;

                Refresh(); // zero the display

                // refresh the display every now and then.
                if( null != s_refreshTimer )
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
        }

        private void OnUnload( object sender, RoutedEventArgs e )
        {
            if( null != s_refreshTimer )
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
        }

        private void OnVisibilityChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if( this.IsVisible )
            {
                // A direct tick when the bar is shown brings the display up to date at once. The
                // null EventArgs is not used.
                s_refreshTimer_Tick( sender, null );

                // refresh the display every now and then.
                if( null != s_refreshTimer )
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
            else
            {
                if( null != s_refreshTimer )
                    s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }
        #endregion //Load/Unload
        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------
    }
}
