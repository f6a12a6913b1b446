#nullable disable
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.GUIFramework.Assigner.Meters;

using SingleMeterBarInfo = PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo;
using MeterDisplayType = PRIRORA.MeterSlotsLib.MeterDisplayType;
using MeterSettings = PRIRORA.MeterSlotsLib.MeterSettings;
using MeterSlots = PRIRORA.MeterSlotsLib.MeterSlots;
using MeterTableScale = PRIRORA.MeterSlotsLib.MeterTableScale;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for BiDirectionalMeterBar.xaml
    /// </summary>
    internal partial class BiDirectionalMeterBar : MeterBarControl
    {
        #region Attributes

        /// <summary>
        /// The meter bar number that is associated with the metering details used to
        /// update this object.
        /// </summary>
        private int currBarNo;

        /// <summary>
        /// One timer is shared by every instance of this class; each instance adds or removes its
        /// own Tick handler as it loads, unloads or changes visibility.
        /// </summary>
        static DispatcherTimer s_refreshTimer;
        const double INIT_DISPLAY_DB_VAL = 0.0;
        readonly List<SingleMeterBarInfo> m_meterList = new List<SingleMeterBarInfo>();
        double m_dispDbVal = 0.0; // see DM 61342
        MeterDisplayType m_displayType = MeterDisplayType.BiDirectional;

        /// <summary>
        /// The two wrap margins are cached so that the rectangles are only touched when one of them
        /// really changes.
        /// </summary>
        double m_fillFraction, m_fillLength, m_activeRectWrapMargin, m_blankRectWrapMargin;
        bool m_wrapMarginsChanged;
        double m_totalLength;

        #endregion
        //////////////////////////////////////////////////////////////////////////////////////////

        public BiDirectionalMeterBar()
        {
            InitializeComponent();

            //--------------------------------------------------------------------------------------
            // Setup the widget's timer ticker.
            //
            if( s_refreshTimer == null )
            {
                // Send priority means ticks are run ahead of normal dispatcher work, so the meters
                // stay smooth while the UI thread is busy.
                s_refreshTimer = new DispatcherTimer( DispatcherPriority.Send );
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds( MeterSettings.MeterUpdateMs );
                // The timer is started once and never stopped here, so it keeps running with no
                // handlers once every bar has gone.
                s_refreshTimer.IsEnabled = true;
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
            DependencyProperty.Register("BarNo", typeof(int), typeof(BiDirectionalMeterBar),
                new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        /// <summary>
        /// Get the meter attributes associated with the current meter bar number.
        /// </summary>
        SingleMeterBarInfo MeterInfo
        {
            get
            {
                // Returns null when BarNo is unset (-1) or points past the list, and callers treat
                // that as "no signal".
                if (currBarNo >= 0 && currBarNo < m_meterList.Count)
                    return m_meterList[currBarNo];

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
            var uc = (BiDirectionalMeterBar)source;
            // Mirrored into a plain field so that the timer tick avoids a dependency-property
            // lookup on every call.
            uc.currBarNo = uc.BarNo;
            OnSingleMeterBarsPropertyChanged( source, e );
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
            DependencyProperty.Register( "SingleMeterBars", typeof( List<SingleMeterBarInfo> ), 
                typeof( BiDirectionalMeterBar ),
                new PropertyMetadata( OnSingleMeterBarsPropertyChanged ) );

        /// <summary>
        /// Invoked when the SingleMeterBars dependency property has been changed.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnSingleMeterBarsPropertyChanged( DependencyObject source, DependencyPropertyChangedEventArgs e )
        {
            var c = (BiDirectionalMeterBar)source;

            // The list is rebuilt as a copy of the bound list, so changes made to the caller's
            // list later are not seen until the property is set again.
            c.m_meterList.Clear();

            if( c.SingleMeterBars == null )
            {
                c.Visibility = Visibility.Collapsed;
                return;
            }

            c.m_meterList.AddRange( c.SingleMeterBars.ToArray() );

            // A bar number out of range hides the control instead of throwing; MeterInfo then
            // returns null and the ticks show zero.
            if( c.currBarNo < 0 || c.currBarNo >= c.m_meterList.Count )
            {
                c.Visibility = Visibility.Collapsed;
                return;
            }

            // Starting at 0 dB shows an empty, inactive meter until the next tick brings a real
            // level.
            c.m_dispDbVal = 0; // reset back to zero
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
        #region Event Handling

        /// <summary>
        /// Method that gets called when the size of the element changes.
        /// </summary>
        /// <param name="sizeInfo"></param>
        protected override void OnRenderSizeChanged( SizeChangedInfo sizeInfo )
        {
            base.OnRenderSizeChanged( sizeInfo );

            // length available for each 1/2 section of the meter bar.
            m_totalLength = meterArea.ActualHeight / 2;

            Refresh();
        }

        /// <summary>
        /// Refresh meter display
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void s_refreshTimer_Tick( object sender, EventArgs e )
        {
            // If there is no meter info or the control is hidden, 0 dB is passed on and the bar
            // empties.
            var dispDbVal = 0.0;

            if( MeterInfo != null && this.IsVisible )
            {
                // look for the peak level among all the levels associated with this meter bar
                // display.  if all levels for this meter are 0, then the level passed to 
                // refresh will be 0 (or "-inf" dB).

                foreach( var me in MeterInfo.MeterEntries )
                {
                    var rawVal = MeterSlots.GetRawMeterValue( me );
                    double tmpVal;

                    // A NaN or non-positive raw value is given 0 dB, the same as a level of
                    // exactly 1.0, and both read as inactive.
                    if( Double.IsNaN( rawVal ) || rawVal <= 0 )
                    {
                        tmpVal = 0;
                    }
                    else
                    {
                        // Amplitude to dB: a raw 2.0 gives about +6.02 dB and a raw 0.5 gives
                        // about -6.02 dB.
                        tmpVal = 20.0 * Math.Log10( rawVal );
                    }

                    // The entry furthest from 0 dB wins whatever its sign, so -9 dB is shown
                    // rather than +3 dB.
                    if( Math.Abs( dispDbVal ) < Math.Abs( tmpVal ) )
                        dispDbVal = tmpVal;
                }
            }

            m_dispDbVal = dispDbVal;
            Refresh();
        }

        /// <summary>
        /// notification to refresh the display in response to new metering info.
        /// </summary>
        private void Refresh()
        {
            //----------------------------------------------------------------------------------
            // calc the fraction of *both* bars (not just one bar) which will be filled, based
            // upon the level in dB to display.  0.5 fill-fraction == "-inf"; 0.0 == "+inf";

            m_fillFraction = MeterTableScale.GetMeterFill( m_dispDbVal, m_displayType );

            // physical pixel length of the level indicator = fill fraction * total length.
            m_fillLength = m_fillFraction * m_totalLength;

            // enforce legal positive values
            if( m_fillLength > m_totalLength )
                m_fillLength = m_totalLength;
            if( m_fillLength < 0 )
                m_fillLength = 0;

            // length that should be (nominally) *wrapped* (ie: not displayed) at the bottom
            // end of the slider.  since we're dealing with a bottom-drawn slider, the initial
            // state is the entire slider is wrapped and the active level is lies - initially -
            // at the bottom.
            double blankRectLength = Math.Ceiling( m_totalLength - m_fillLength );

            //----------------------------------------------------------------------------------
            // if the display dB level is 0 or less, then it is considered "not active", and the
            // entire slider area must be wrapped, and the colored region will appear to drop to
            // the bottom of of the meter area.  otherwise, the (sign of the) display dB level
            // drives the part of the slider that is wrapped.

            if( m_dispDbVal == 0 )
            {
                // Exactly 0 dB hides both halves fully, so the display shows no deviation.
                m_activeRectWrapMargin = m_totalLength;
                m_blankRectWrapMargin = m_totalLength;
                m_wrapMarginsChanged = true;
            }
            else
            {
                var isPositive = (m_dispDbVal > 0);

                // Positive levels wrap only the upper half; the lower half is hidden completely.
                // Negative levels do the reverse.
                if( isPositive && ( blankRectLength != m_activeRectWrapMargin || m_blankRectWrapMargin != m_totalLength ) )
                {
                    // The half that moves is compared with its last margin and the other half with
                    // full length, so an unchanged level sets no property.
                    m_activeRectWrapMargin = blankRectLength;
                    m_blankRectWrapMargin = m_totalLength;
                    m_wrapMarginsChanged = true;
                }
                else if( !isPositive && ( blankRectLength != m_blankRectWrapMargin || m_activeRectWrapMargin != m_totalLength ) )
                {
                    m_activeRectWrapMargin = m_totalLength;
                    m_blankRectWrapMargin = blankRectLength;
                    m_wrapMarginsChanged = true;
                }
            }
            //----------------------------------------------------------------------------------

            if( m_wrapMarginsChanged )
            {
                // These are written only when a margin really changed, so unchanged ticks cost no
                // layout work.
                activeRect.Value = m_activeRectWrapMargin;
                blankRect.Value = m_blankRectWrapMargin;
                m_wrapMarginsChanged = false;
            }
        }
        #endregion
        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------

        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------
        #region Load/Unload

        private void OnLoad( object sender, RoutedEventArgs e )
        {
            // A bar loaded while hidden does not subscribe here; OnVisibilityChanged subscribes it
            // when it is shown.
            if( this.IsVisible )
            {
                m_dispDbVal = 0;

                Refresh(); // zero the display

                // refresh the display every now and then.
                if( null != s_refreshTimer )
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
        }

        /// <summary>
        /// Unsubscribing is required because the static timer holds a reference to every handler,
        /// so a bar left subscribed would be kept alive and updated after it leaves the tree.
        /// </summary>
        private void OnUnload( object sender, RoutedEventArgs e )
        {
            if( null != s_refreshTimer )
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
        }

        /// <summary>
        /// Load and a change to visible can both add the handler; a delegate added twice runs twice
        /// on each tick until it is removed twice.
        /// </summary>
        private void OnVisibilityChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if( this.IsVisible )
            {
                m_dispDbVal = 0;

                Refresh(); // zero the display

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
        #endregion
        //--------- ---------- ---------- ---------- ---------- ---------- ---------- ----------
    }
}
