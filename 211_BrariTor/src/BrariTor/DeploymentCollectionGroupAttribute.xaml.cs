/*
 * Drives a vertical level meter for one bar of a meter-bar list. A dispatcher timer shared by all
 * instances ticks each subscribed control. On each tick the control reads the raw and peak values
 * of every meter entry in its bar, takes the loudest in dB, and moves a smoothed display level
 * toward it with a time-scaled, clamped step. The smoothed level sizes two covers over the LED and
 * content areas, the peak places a hold marker, and the overload flags show or collapse the 0 dB
 * and 6 dB lines and are published through setter-less dependency properties. Every drawing step
 * uses layout heights cached on each size change, and BarNo has to be set before SingleMeterBars
 * because only the list handler checks visibility against the index.
 */
namespace BrariTor
{
    using static PRIRORA.DisplayUtils.MeterFormatConverter;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Ranges;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    internal partial class OverloadableSignalMeterBar:UserControl
    {
        /// <summary>
        /// Used for the display range and fill math below; the tick's decay step names the same
        /// Digital type directly.
        /// </summary>
        private const MeterDisplayType DisplayType = MeterDisplayType.Digital;
        /// <summary>
        /// Floor level in dB, used for NaN or non-positive readings and as the reset value on load
        /// and on list change.
        /// </summary>
        private const double InitDisplayDbVal = -43;

        #region Fields

        /// <summary>
        /// Mirrored from BarNo by its change handler; MeterInfo reads it.
        /// </summary>
        private int _barNo;

        /// <summary>
        /// Private copy of the SingleMeterBars list, refilled on each property change, so later
        /// edits to the bound list are not seen until the property is set again.
        /// </summary>
        private readonly List<SingleMeterBarInfo> _meterBars = new List<SingleMeterBarInfo>(); 

        /// <summary>
        /// Smoothed level in dB that the bar shows; each tick moves it toward the loudest current
        /// reading.
        /// </summary>
        private double _displayDbLevel = InitDisplayDbVal;
        /// <summary>
        /// Content top is the end area height plus the LED area height, cached on size change; fill
        /// fractions are scaled to it.
        /// </summary>
        private double _oldContentTop;
        private double _oldEnd1Height;
        private double _oldLedAreaHeight;
        /// <summary>
        /// Last covered height written to the covers, so they are only rewritten when it moves.
        /// </summary>
        private double _oldBottom;

        /// <summary>
        /// Scale bounds converted from dB to linear amplitude as 10^(dB/20); a bound of -40 dB, for
        /// example, gives 0.01, so raw linear readings can be clamped before the log conversion.
        /// </summary>
        private readonly double _minDisplayValue = Math.Pow( 10, 0.05*MeterTableScale.MinScaleVal(DisplayType) );
        private readonly double _maxDisplayValue = Math.Pow( 10, 0.05*MeterTableScale.MaxScaleVal(DisplayType) );
        /// <summary>
        /// Static, so the first instance of this class creates the timer and all instances share
        /// it, each attaching its own Tick handler.
        /// </summary>
        private static DispatcherTimer s_refreshTimer;
        /// <summary>
        /// Set when a reading reaches +6 dB and cleared only after the hold time passes without
        /// another such reading.
        /// </summary>
        private bool _overload6dB;
        /// <summary>
        /// True when any meter entry of this bar reported overload on the last tick that read them.
        /// </summary>
        private bool _ssEnableOverload;
        /// <summary>
        /// Stopwatch timestamps of the previous tick and of the last tick whose level reached +6
        /// dB.
        /// </summary>
        private long _ssLastTicks;
        private long _ssLastTopEndOverload;
        /// <summary>
        /// Peak hold position in dB, never below the smoothed level.
        /// </summary>
        private double _topEndPosition = -43;
        /// <summary>
        /// Gates MoveMarker; true while PeakHoldVisibility is Visible.
        /// </summary>
        private bool _first = true;
        /// <summary>
        /// Only Bottom changes; Thickness is a value type, so each assignment to a Margin copies
        /// it.
        /// </summary>
        private Thickness _overloadThickness = new Thickness( 2, 0, 2, 0 );

        #endregion

        public OverloadableSignalMeterBar()
        {
            InitializeComponent();
            // The timer is enabled at once and ticks even with no handlers; instances subscribe in
            // OnLoad or when they turn visible.
            if( s_refreshTimer == null )
            {
                s_refreshTimer = new DispatcherTimer( DispatcherPriority.Send )
                    {
                        Interval = TimeSpan.FromMilliseconds( MeterSettings.METER_UPDATE_MS ), 
                        IsEnabled = true
                    };
            }
        }

        /// <summary>
        /// The -1 default does not run the change callback, so _barNo stays 0 and bar 0 is used
        /// until BarNo is set.
        /// </summary>
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register("BarNo", typeof( int ), typeof( OverloadableSignalMeterBar ),
                                        new UIPropertyMetadata( -1, OnBarNoPropertyChanged ) );

        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register( "SingleMeterBars", typeof( List<SingleMeterBarInfo> ),
                                         typeof( OverloadableSignalMeterBar ),
                                         new PropertyMetadata( OnSingleMeterBarsPropertyChanged ) );


        /// <summary>
        /// No public setter; ShowBottomsUp writes these from the overload state on each update so
        /// bindings can follow it.
        /// </summary>
        public static readonly DependencyProperty Overload0dBProperty =
            DependencyProperty.Register( "Overload0dB", typeof( bool ), typeof( OverloadableSignalMeterBar ), new UIPropertyMetadata( false ) );

        public static readonly DependencyProperty Overload6dBProperty =
            DependencyProperty.Register( "Overload6dB", typeof( bool ), typeof( OverloadableSignalMeterBar ), new UIPropertyMetadata( false ) );
        
        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register( "PeakHoldVisibility", typeof( Visibility ),
                                         typeof( OverloadableSignalMeterBar ),
                                         new UIPropertyMetadata( Visibility.Visible,
                                                                 OnPeakHoldVisibilityChanged ) );

        /// <summary>
        /// Gets MeterInfo of the current bar number
        /// </summary>
        private SingleMeterBarInfo MeterInfo
        {
            get {
                // Returns null for a negative or out-of-range index, such as 3 with three bars,
                // and the tick then reads nothing.
                if( _barNo >= 0 && _barNo < _meterBars.Count )
                    return _meterBars[_barNo];
                return null;
            }
        }

        /// <summary>
        /// Sets the BarNo when the DependecyProperty changes
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnBarNoPropertyChanged( DependencyObject source, DependencyPropertyChangedEventArgs e )
        {
            var myMeter = ( OverloadableSignalMeterBar )source;
            // Only stores the index; visibility is decided when SingleMeterBars changes, so a
            // BarNo set later does not change visibility until the list is set again.
            myMeter._barNo = myMeter.BarNo;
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
            var c = ( OverloadableSignalMeterBar ) source;
            // Cleared first so the null and out-of-range exits leave no stale bars for MeterInfo.
            c._meterBars.Clear();
            //When no MeterBarInfo is set, set SignalMeter to hidden
            if( c.SingleMeterBars == null ) {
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
            // Zeroing the last +6 dB time makes the hold window count as elapsed, so a held 6 dB
            // flag can clear on the next tick below +6 dB unless the hold is unbounded.
            c._ssLastTopEndOverload = 0;
            // Starts the new bar from the floor, so the level rises from the bottom.
            c._displayDbLevel = InitDisplayDbVal;
            c.UpdateMeters();
            c.Visibility = Visibility.Visible;
        }
        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        //Overload0dB Changed in the render code
        public bool Overload0dB {
            get { return (bool) GetValue( Overload0dBProperty ); }
        }

        //Overload6dB Changed in the render code
        public bool Overload6dB
        {
            get { return ( bool )GetValue( Overload6dBProperty ); }
        }

        /// <summary>
        /// Peak Hold = Visible => _first = true;
        /// Enables the peak hold marker
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnPeakHoldVisibilityChanged( DependencyObject source, DependencyPropertyChangedEventArgs e )
        {
            var c = ( OverloadableSignalMeterBar ) source;
            c._first = c.PeakHoldVisibility == Visibility.Visible;
        }
        public Visibility PeakHoldVisibility
        {
            get { return ( Visibility )GetValue( PeakHoldVisibilityProperty ); }
            set { SetValue( PeakHoldVisibilityProperty, value ); }
        }

        /// <summary>
        /// Exposes the smoothed level; a value set here becomes the starting point of the next
        /// tick's smoothing.
        /// </summary>
        public double DbLevel
        {
            get { return _displayDbLevel;}
            set { _displayDbLevel = value;}
        }        

        protected override void OnRenderSizeChanged( SizeChangedInfo sizeInfo )
        {
            base.OnRenderSizeChanged( sizeInfo );
            // Caches the end and LED area heights that MoveContent and MoveMarker split the bar
            // into.
            _oldEnd1Height = Color1.ActualHeight;
            _oldLedAreaHeight = LedArea.ActualHeight;
            _oldContentTop = _oldEnd1Height + _oldLedAreaHeight;
            UpdateMeters();
        }


        /// <summary>
        /// calculates the max Values of all Channels and sets Overload0db, Overload6db
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void s_refreshTimer_Tick( object sender, EventArgs e )
        {
            // Both maxima start at the floor, so with no bar or while hidden the display decays
            // toward -43 dB.
            var maxLevel = InitDisplayDbVal;
            //Peak
            var maxPeakLevel = InitDisplayDbVal;
            if( MeterInfo != null && IsVisible )
            {
                // Reset only when entries are read; while hidden or without a bar the previous
                // overload state is kept.
                _ssEnableOverload = false;
                //try to find the maximum db Value of all meter entries
                foreach( var meterEntry in MeterInfo.MeterEntries )
                {
                    // Index 0 is used as the raw level and index 1 as the peak, both converted
                    // from linear to dB below.
                    var rawAndPeak = MeterSlots.GetRawAndPeakMeterValue( meterEntry );
                    //Peak
                    var levelRaw = double.NaN;
                    // NaN or non-positive values have no logarithm, so they map to the floor.
                    if( double.IsNaN( rawAndPeak[0] ) || rawAndPeak[0] <= 0.0 )
                    {
                        levelRaw = InitDisplayDbVal;
                    }
                    else
                    {
                        // Clamping in linear units keeps the dB result inside the scale; a raw 0.5
                        // within range gives 20*log10(0.5) ≈ -6.02 dB.
                        levelRaw =
                        RangeLimitHelper.RangeLimit( rawAndPeak[0], _minDisplayValue, _maxDisplayValue );
                        levelRaw = 20*Math.Log10( levelRaw );
                    }

                    var levelPeak = double.NaN;

                    if( double.IsNaN( rawAndPeak[1] ) || rawAndPeak[1] <= 0.0 )
                    {
                        levelPeak = InitDisplayDbVal;
                    }
                    else
                    {
                        // The peak is not clamped, so it can lie outside the display range.
                        levelPeak = 20*Math.Log10( rawAndPeak[1] );
                    }
                    //Peak Hold
                    maxLevel = Math.Max( maxLevel, levelRaw );
                    maxPeakLevel = Math.Max( maxPeakLevel, levelPeak );

                    //Read the meter overload
                    if( !_ssEnableOverload )
                        _ssEnableOverload = MeterSlots.GetMeterOverload( meterEntry );
                }
            }
            //Calculate Decay Time
            long nowTicks = Stopwatch.GetTimestamp();
            // Seconds since the previous tick; the first tick measures from timestamp zero, which
            // makes this large and leaves the step to the clamp below.
            double deltaTime = ( nowTicks - _ssLastTicks )/( double )Stopwatch.Frequency;
            _ssLastTicks = nowTicks;
            // Rising when the target is at or above the shown level.
            bool isUp = maxLevel >= _displayDbLevel;

            // The returned rate is scaled by the elapsed seconds, so the speed does not depend on
            // tick spacing.
            double deltaDb = MeterTableScale.GetScaledDeltaDb( isUp, _displayDbLevel,
                                                                       MeterDisplayType.Digital, null, null );

            deltaDb *= deltaTime;
            if( isUp )
            {
                // Caps the rise at the gap: with display -20, target -10 and a step of 5 the level
                // goes to -15, while a step of 15 stops at -10.
                deltaDb = Math.Min( deltaDb, maxLevel - _displayDbLevel );
            }
            else
            {
                // Math.Max bounds the step by maxLevel - _displayDbLevel, which is negative here,
                // so the fall can't pass the target.
                deltaDb = Math.Max( deltaDb, maxLevel - _displayDbLevel );
            }
            _displayDbLevel += deltaDb;
            //Peak Hold
            //Hold has to be: Higher than Peak 
            _topEndPosition = Math.Max( maxPeakLevel, _displayDbLevel );
            //when the level reaches +6 dB
            if( maxLevel >= 6 )
            {
                // Each reading at or above +6 dB restarts the hold window.
                _overload6dB = true;
                _ssLastTopEndOverload = nowTicks;
            }
            else if( _overload6dB )
            {
                double timeToHold = Singleton<MeterSettings>.Instance.OverloadHoldDuration;

                // When the setting equals 61, the hold window below becomes int.MaxValue seconds.
                bool holdToInfinity = Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61;

                // Compares elapsed ticks with hold seconds times ticks per second; with a hold of
                // 3, the flag clears once more than 3 s pass since the last +6 dB reading.
                if( nowTicks - _ssLastTopEndOverload >
                    Stopwatch.Frequency*( holdToInfinity ? int.MaxValue : timeToHold ) )
                {
                    _overload6dB = false;
                }
            }
            UpdateMeters();
        }

        /// <summary>
        /// Resizes and Paints the Meter Corrispoundly to Max Db
        /// </summary>
        private void MoveContent()
        {
            // Fill fraction for the level, scaled to pixels and clamped from 0 to content top
            // minus one.
            var fullHeight = MeterTableScale.GetMeterFill( _displayDbLevel, DisplayType );
            var meterHeight = fullHeight*_oldContentTop;
            if( meterHeight > _oldContentTop - 1 )
                meterHeight = _oldContentTop - 1;
            if( meterHeight < 0 )
                meterHeight = 0;
            // Covered height from the top, rounded up to whole pixels.
            var bottom = Math.Ceiling( _oldContentTop - meterHeight );
            //Update the covers only if a change is neccesary
            if( bottom != _oldBottom )
            {
                _oldBottom = bottom;
                // Covers fill the LED area first and spill into the content area. With end 20 and
                // LED 80 (top 100), a fill of 0.1 covers 90, giving LedCover 80 and ContentCover
                // 10. A fill of 0.5 gives LedCover 50 and ContentCover 0.
                if( _oldBottom > _oldLedAreaHeight )
                {
                    LedCover.Value = _oldLedAreaHeight;
                    ContentCover.Value = _oldBottom - _oldLedAreaHeight;
                    return;
                }
                LedCover.Value = _oldBottom;
                ContentCover.Value = 0;
            }
        }

        /// <summary>
        /// Calculates and Plots the position of the Marker
        /// </summary>
        private void MoveMarker()
        {
            if( _first )
            {

                // Marker height from the hold level, one pixel below the fill, floored at 0.
                var fillHeight = MeterTableScale.GetMeterFill( _topEndPosition, DisplayType )*
                                 _oldContentTop - 1;
                if( fillHeight < 0 )
                    fillHeight = 0;
                // Up to end height minus one, the content marker shows with its bottom margin at
                // fillHeight; above that, the end marker shows, offset by the end height. With end
                // 20 and top 100, a fill of 0.1 gives 9 on the content marker, and 0.5 gives 49,
                // which is 29 on the end marker.
                if( fillHeight <= _oldEnd1Height - 1 )
                {
                    if( _overloadThickness.Bottom != fillHeight)
                    {
                        Marker0dBEnd.Opacity = 0;
                        Marker0dBContent.Opacity = 1;
                        _overloadThickness.Bottom = fillHeight;
                        Marker0dBContent.Margin = _overloadThickness;
                    }
                }
                else if( _overloadThickness.Bottom != fillHeight - _oldEnd1Height )
                {
                    Marker0dBEnd.Opacity = 1;
                    Marker0dBContent.Opacity = 0;
                    _overloadThickness.Bottom = fillHeight - _oldEnd1Height;
                    Marker0dBEnd.Margin = _overloadThickness;
                }
            }
        }


        /// <summary>
        /// make Line0dB, Line6dB visible/Collapsed
        /// </summary>
        private void ShowBottomsUp()
        {
            // Lines and markers follow the overload flags; the guards skip assignments already in
            // the target state.
            if( _ssEnableOverload )
            {
                //prevent repaint
                if( Line0dB.Visibility != Visibility.Visible )
                {
                    Line0dB.Visibility = Visibility.Visible;
                    Marker0dB.Visibility = Visibility.Visible;
                }
            }
            else
            {
                //prevent repaint
                if( Line0dB.Visibility != Visibility.Hidden )
                {
                    Line0dB.Visibility = Visibility.Collapsed;
                    Marker0dB.Visibility = Visibility.Collapsed;
                }
            }
            // Publishes the flag through the setter-less dependency property on every update.
            SetValue( Overload0dBProperty, _ssEnableOverload );

            if( _overload6dB )
            {
                //prevent repaint
                if( Line6dB.Visibility != Visibility.Visible )
                {
                    Line6dB.Visibility = Visibility.Visible;
                    Marker6dB.Visibility = Visibility.Visible;
                }
            }
            else
            {
                //prevent repaint
                if( Line6dB.Visibility != Visibility.Hidden )
                {
                    Line6dB.Visibility = Visibility.Collapsed;
                    Marker6dB.Visibility = Visibility.Collapsed;
                }
            }
            SetValue( Overload6dBProperty, _overload6dB );
        }

        #region Update Methods
        /// <summary>
        /// Calls all the Update Methods
        /// </summary>
        private void UpdateMeters()
        {
            // Covers from the smoothed level first, then the peak marker, then the overload lines
            // and properties.
            MoveContent();
            MoveMarker();
            ShowBottomsUp();
        }

        #endregion


        #region Load/Unload

        private void OnLoad( object sender, RoutedEventArgs e )
        {
            // Subscribes only when visible; a hidden control gets its handler later from
            // OnVisibilityChanged.
            if( IsVisible )
            {
                _displayDbLevel = InitDisplayDbVal;
                _topEndPosition = InitDisplayDbVal;
                UpdateMeters();
                if( s_refreshTimer != null )
                    s_refreshTimer.Tick += new EventHandler( s_refreshTimer_Tick );
            }
        }

        private void OnUnload( object sender, RoutedEventArgs e )
        {
            // Removal works because a new delegate for the same method and instance compares equal
            // to the attached one.
            if( s_refreshTimer != null )
                s_refreshTimer.Tick -= new EventHandler( s_refreshTimer_Tick );
        }

        #endregion

        private void OnVisibilityChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if( IsVisible )
            {
                // Retrigger Overload/Peak Values update
                s_refreshTimer_Tick( sender, null );
                if( s_refreshTimer != null )
                    s_refreshTimer.Tick += new EventHandler( s_refreshTimer_Tick );
            }
            else
            {
                // Detaching while hidden stops this bar from reading meters and animating.
                if( s_refreshTimer != null )
                    s_refreshTimer.Tick -= new EventHandler( s_refreshTimer_Tick );
            }
        }

    }
}
