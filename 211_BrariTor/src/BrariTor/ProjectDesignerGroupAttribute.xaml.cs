/*
 * Drives a compact level bar for one bar of a meter-bar list. A dispatcher timer shared by all
 * instances ticks each loaded control, which reads the raw level of every meter entry in its bar,
 * takes the loudest in dB, and moves a smoothed display level toward it with a time-scaled,
 * clamped step. UpdateMeter turns that level into the covered height written to MeterMarker, then
 * publishes Overload as ShowOverload combined with the entries' overload state. The scale is
 * Hires, set by SetDisplayType in the constructor and on LargeScale changes, and the content
 * height is cached from Marker0dB on each size change.
 */
namespace BrariTor
{
    using static PRIRORA.DisplayUtils.MeterFormatConverter;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.UtilsLib.Ranges;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;

    internal partial class OverviewSignalMeterBar: UserControl
    {
        #region Fields
        /// <summary>
        /// Mirrored from BarNo by its change handler; it stays 0 until BarNo is set, because the -1
        /// default runs no callback.
        /// </summary>
        int _barNo;

        /// <summary>
        /// Private copy of SingleMeterBars, refilled on each change of that property.
        /// </summary>
        private readonly List<SingleMeterBarInfo> _meterBars = new List<SingleMeterBarInfo>();

        /// <summary>
        /// Scale type for range and fill math; SetDisplayType recomputes the linear bounds with it.
        /// </summary>
        MeterDisplayType _bitRez;
        double _minDisplayValue;
        double _maxDisplayValue;
        /// <summary>
        /// Last covered height written to MeterMarker.
        /// </summary>
        double _oldBottom;
        private const double InitDisplayDbVal = -43;
        private double _displayDbLevel = InitDisplayDbVal;
        private double _oldContentTop;
        /// <summary>
        /// Reset at the start of each tick, then true if any entry of this bar reports overload.
        /// </summary>
        private bool _overload;
        /// <summary>
        /// Static, so the first instance of this class creates the timer and all instances share
        /// it.
        /// </summary>
        private static DispatcherTimer s_refreshTimer;
        /// <summary>
        /// Timestamp of the last MeterMarker write, used for the 0.2 s rewrite.
        /// </summary>
        private long _lastMarkerUpdate;
        private long _lastTicks;
        #endregion

        public OverviewSignalMeterBar()
        {
            SetDisplayType( MeterDisplayType.Hires );



            InitializeComponent();
            // Aliased edge mode renders without anti-aliased edges, matching the whole-pixel
            // covered heights.
            RenderOptions.SetEdgeMode( this, EdgeMode.Aliased );

            if( s_refreshTimer == null )
            {
                s_refreshTimer = new DispatcherTimer( DispatcherPriority.Send );
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds( MeterSettings.METER_UPDATE_MS );
                s_refreshTimer.IsEnabled = true;
            }
        }


        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register( "BarNo", typeof( int ), typeof( OverviewSignalMeterBar ),
                                         new UIPropertyMetadata( -1, OnBarNoPropertyChanged ) );

        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register( "SingleMeterBars", typeof( List<SingleMeterBarInfo> ),
                                         typeof( OverviewSignalMeterBar ),
                                         new PropertyMetadata( OnSingleMeterBarsPropertyChanged ) );

        public static readonly DependencyProperty LargeScaleProperty =
            DependencyProperty.Register( "LargeScale", typeof( bool ), typeof( OverviewSignalMeterBar ),
                                         new UIPropertyMetadata( false, OnLargeScaleChanged ) );

        public static readonly DependencyProperty OverloadProperty =
            DependencyProperty.Register( "Overload", typeof( bool ), typeof( OverviewSignalMeterBar ),
                                         new UIPropertyMetadata( false ) );

        public static readonly DependencyProperty ShowOverloadProperty =
            DependencyProperty.Register( "ShowOverload", typeof( bool ), typeof( OverviewSignalMeterBar ),
                                         new UIPropertyMetadata( false ) );

        /// <summary>
        /// gets MeterInfo of the current bar number
        /// </summary>
        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                // Returns null for an out-of-range index, and the tick then reads nothing.
                if( _barNo >= 0 && _barNo < _meterBars.Count )
                    return _meterBars[_barNo];
                return null;
            }
        }

        /// <summary>
        /// sets the bar number dependencyproperty
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnBarNoPropertyChanged( DependencyObject source, DependencyPropertyChangedEventArgs e )
        {
            var c = (OverviewSignalMeterBar)source;
            // Only stores the index; visibility is decided when SingleMeterBars changes, so BarNo
            // must be set before the list.
            c._barNo = c.BarNo;
        }
        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        /// <summary>
        /// Takes over the meter bars when the dependency property changes and updates the UserControl
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnSingleMeterBarsPropertyChanged( DependencyObject source, DependencyPropertyChangedEventArgs e )
        {
            var c = (OverviewSignalMeterBar)source;
            // Cleared first so the null and out-of-range exits leave no stale bars for MeterInfo.
            c._meterBars.Clear();
            //When no MeterBarInfo is set, set SignalMeter to hidden
            if( c.SingleMeterBars == null )
            {
                c.Visibility = Visibility.Hidden;
                return;
            }
            //Else Add a new MeterBarInfo
            c._meterBars.AddRange( c.SingleMeterBars.ToArray() );
            if( c._barNo < 0 || c._barNo >= c._meterBars.Count )
            {
                c.Visibility = Visibility.Hidden;
                return;
            }
            // Zeroing the marker timestamp makes the 0.2 s interval count as elapsed, so the next
            // MoveMarker writes MeterMarker.
            c._lastMarkerUpdate = 0;
            c._displayDbLevel = InitDisplayDbVal;
            c.UpdateMeter();
            c.Visibility = Visibility.Visible;
        }
        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        /// <summary>
        /// Property LargeScale Triggers the Changed Handler when changed
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnLargeScaleChanged( DependencyObject source, DependencyPropertyChangedEventArgs e )
        {
            var myMeter = (OverviewSignalMeterBar)source;
            // Applies Hires whatever the new value is, then redraws with the recomputed bounds.
            myMeter.SetDisplayType( MeterDisplayType.Hires );
            myMeter.UpdateMeter();
        }
        /// <summary>
        /// When changed, resets the scale and updates the meter
        /// </summary>
        public bool LargeScale
        {
            get { return (bool)GetValue(LargeScaleProperty); }
            set { SetValue(LargeScaleProperty, value); }
        }

        ///<summary>
        /// Wather of if Overload => MeterSlots.GetMeterOverload
        ///</summary>
        public bool Overload
        {
            get { return (bool)GetValue(OverloadProperty); }
        }
        ///<summary>
        /// Wather of if Overload => MeterSlots.GetMeterOverload
        ///</summary>
        public bool ShowOverload
        {
            get { return (bool)GetValue(ShowOverloadProperty); }
            set { SetValue(ShowOverloadProperty,value);}
        }

        /// <summary>
        /// Sets the scale that is used to calculate the position of the db value
        /// </summary>
        /// <param name="rez"></param>
        private void SetDisplayType( MeterDisplayType rez )
        {
            _bitRez = rez;

            // Converts dB bounds to linear amplitude as 10^(dB/20); a -60 dB bound, for example,
            // gives 0.001, so raw readings can be clamped before the log.
            _minDisplayValue = Math.Pow( 10, 0.05 * MeterTableScale.MinScaleVal( _bitRez ) );
            _maxDisplayValue = Math.Pow( 10, 0.05 * MeterTableScale.MaxScaleVal( _bitRez ) );
        }

        protected override void OnRenderSizeChanged( SizeChangedInfo sizeInfo )
        {
            base.OnRenderSizeChanged( sizeInfo );


            // Fill fractions are scaled to this height.
            _oldContentTop = Marker0dB.ActualHeight;
            UpdateMeter();
        }
        
        /// <summary>
        /// calculates the db value.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void s_refreshTimer_Tick( object sender, EventArgs e )
        {
            var maxLevel = InitDisplayDbVal;
                 // Cleared every tick, so Overload drops as soon as no entry reports it, and also
                 // while hidden or without a bar.
                 _overload = false;
                if( MeterInfo != null && IsVisible )
                {
                    foreach( var meterEntry in MeterInfo.MeterEntries )
                    {
                        var rawLevel = MeterSlots.GetRawMeterValue( meterEntry );
                        var levelRaw = double.NaN;
                        // NaN or non-positive readings have no logarithm and map to the floor.
                        if( double.IsNaN( rawLevel ) || rawLevel <= 0.0 )
                        {
                            levelRaw = InitDisplayDbVal;
                        }
                        else
                        {
                            // Clamping in linear units keeps the dB value on the scale; a raw 0.1
                            // within range gives 20*log10(0.1) = -20 dB.
                            levelRaw =
                                RangeLimitHelper.RangeLimit( rawLevel, _minDisplayValue, _maxDisplayValue );

                            levelRaw = 20 * Math.Log10( levelRaw );
                        }


                        maxLevel = Math.Max( maxLevel, levelRaw );
                        // Stops querying once any entry reports overload.
                        if(!_overload)
                        _overload = MeterSlots.GetMeterOverload( meterEntry );
                    }
                }         
            
            //Calculate the Decay
            var nowTicks = Stopwatch.GetTimestamp();
            // Seconds since the previous tick; the first tick measures from timestamp zero, so the
            // step is left to the clamp.
            var deltaTime = ( nowTicks - _lastTicks ) / ( double )Stopwatch.Frequency;
            _lastTicks = nowTicks;
            var isUp = maxLevel >= _displayDbLevel;

            // The rate is scaled by elapsed seconds, so the speed does not depend on tick spacing.
            var deltaDb 
                = MeterTableScale.GetScaledDeltaDb( isUp, _displayDbLevel, _bitRez,null, null );

            deltaDb *= deltaTime;
            if( isUp )
            {
                // Caps the rise at the gap: display -30, target -20 and a step of 4 give -26,
                // while a step of 12 stops at -20.
                deltaDb = Math.Min( deltaDb, maxLevel - _displayDbLevel );
            }

            else
            {
                // Math.Max bounds the step by the negative gap, so the fall can't pass the target.
                deltaDb = Math.Max( deltaDb, maxLevel - _displayDbLevel );
            }
            _displayDbLevel = _displayDbLevel + deltaDb;
            //Update the Meter
            UpdateMeter();
        }

        private void MoveMarker()
        {
            var pixMeterContent 
                = MeterTableScale.GetMeterFill( _displayDbLevel, _bitRez) * _oldContentTop;
            // Keeps at least one pixel covered at full scale.
            pixMeterContent = Math.Min( pixMeterContent, _oldContentTop - 1 );
            //MinimumsValueChecking
            pixMeterContent = Math.Max( pixMeterContent, 0 );
            // Covered height from the top, rounded up: a content height of 100 and a fill of 0.25
            // give 75.
            var bottom = Math.Ceiling( _oldContentTop - pixMeterContent );

            //0.2sec or changed 
            var up = false;
            // A changed height is written at once; otherwise the same value is rewritten once more
            // than 0.2 s has passed since the last write.
            if( bottom != _oldBottom )
            {
                _oldBottom = bottom;
                up = true;
            }
            //Writes the uncovered height to the marker
            if( up || Stopwatch.GetTimestamp() - _lastMarkerUpdate > Stopwatch.Frequency*0.2 )
            {
                _lastMarkerUpdate = Stopwatch.GetTimestamp();
                MeterMarker.Value = _oldBottom;
            }
            
        }

        /// <summary>
        /// Sets Overload when if Peak Hold is allowed
        /// </summary>
        private void MakeOverload()
        {
            // True only when ShowOverload and an entry overload both hold; written only when it
            // differs, to avoid needless property changes.
            var value = ShowOverload && _overload;
            if( Overload != value )
                SetValue( OverloadProperty, value );
        }

        /// <summary>
        /// updates the Content of the Meter ad Overload Point
        /// </summary>
        private void UpdateMeter()
        {
            // Marker first, then the overload property.
            MoveMarker();
            MakeOverload();
        }

        
        /// <summary>
        /// eventhandler for on load event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoad( object sender, RoutedEventArgs e )
        {
            // Subscribes without checking visibility; while hidden, MeterInfo reads are skipped
            // and the level decays toward the floor.
            if( s_refreshTimer != null )
                s_refreshTimer.Tick += new EventHandler( s_refreshTimer_Tick );
            // Starts from the floor so the first ticks rise from the bottom.
            _displayDbLevel = InitDisplayDbVal;
            UpdateMeter();
        }

        /// <summary>
        /// eventhandler for on unload event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnload( object sender, RoutedEventArgs e )
        {
            // Removal works because a new delegate for the same method and instance compares equal
            // to the attached one.
            if( s_refreshTimer != null )
                s_refreshTimer.Tick -= new EventHandler( s_refreshTimer_Tick );
        }

    }
}
