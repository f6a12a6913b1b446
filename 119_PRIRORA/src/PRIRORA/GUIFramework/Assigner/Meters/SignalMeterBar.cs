/*
 * Shows one vertical signal meter bar. The bar picks its entry from SingleMeterBars by BarNo and
 * hands it to a MeteredSignalLevel, which holds the level being shown. One static DispatcherTimer
 * is shared by every instance: each loaded bar hooks its Tick, refreshes the level and then
 * redraws. A redraw sets the fill height in whole pixels, moves the peak-hold indicator and shows
 * or hides the overload marks. When LazyUpdate is set, small changes to the fill height are held
 * back until a large jump, enough pending changes or a 0.2 s timeout forces them through.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;

#endregion Using Directives

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// A control that displays a single signal meter bar.
    /// </summary>
    public partial class SignalMeterBar : MeterBarControl
    {
        /// <summary>
        /// Initial signal level in dB shown by the meter.
        /// </summary>
        public const double InitDisplayDbVal = -61.0;
        /// <summary>
        /// Compared against the change in fill proportion between two redraws. For example, a move
        /// from 0.40 to 0.47 differs by 0.07, which is more than 0.05, so in lazy mode the new
        /// height is written at once.
        /// </summary>
        private const double LazyUpdateProportionChangeThreshold = 0.05;  // 5%
        /// <summary>
        /// A bar number below zero never matches an entry in UpdateMeterInfo, so a bar left at this
        /// default stays collapsed.
        /// </summary>
        private const int DefaultBarNo = -1;

        /// <summary>
        /// The bar number.
        /// </summary>
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register("BarNo", typeof(int), typeof(SignalMeterBar),
                new UIPropertyMetadata(DefaultBarNo, ProcessBarNoChanged));

        /// <summary>
        /// Dependency property that contains the meters bar info objects.
        /// </summary>
        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars", typeof(List<MeterFormatConverter.SingleMeterBarInfo>),
                typeof(SignalMeterBar), new PropertyMetadata(ProcessMeterChanged));

        /// <summary>
        /// Dependency property that indicates if the meter bar should display a long or short meter.
        /// </summary>
        public static readonly DependencyProperty LargeScaleProperty =
            DependencyProperty.Register("LargeScale", typeof(bool), typeof(SignalMeterBar),
                new UIPropertyMetadata(false, ProcessScaleChanged));

        /// <summary>
        /// Dependency property that indicates if the meter bar has an overload on either channel.
        /// </summary>
        public static readonly DependencyProperty OverloadProperty =
            DependencyProperty.Register("Overload", typeof(bool), typeof(SignalMeterBar),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Dependency property that indicates if the meter bar should display the holding segments.
        /// </summary>
        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register("PeakHoldVisibility", typeof(Visibility), typeof(SignalMeterBar),
            new UIPropertyMetadata(Visibility.Visible, new PropertyChangedCallback(ProcessPeakHoldVisibilityChanged)));

        /// <summary>
        /// Dependency property that indicates if the meter bar should display the overload indicator.
        /// </summary>
        public static readonly DependencyProperty ShowOverloadProperty =
            DependencyProperty.Register("ShowOverload", typeof(bool), typeof(SignalMeterBar),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Dependency property that indicates that the meter bar should use the lazy update algorithm.
        /// </summary>
        public static readonly DependencyProperty LazyUpdateProperty =
            DependencyProperty.Register("LazyUpdate", typeof(bool), typeof(SignalMeterBar),
            new UIPropertyMetadata(false, new PropertyChangedCallback(ProcessLazyUpdateChanged)));        

        /// <summary>
        /// Contains the reconstructed display level of this meter bar.
        /// </summary>
        private readonly MeteredSignalLevel m_signalLevel = new MeteredSignalLevel(InitDisplayDbVal);

        /// <summary>
        /// Created once for the type and enabled at once. Each loaded instance adds its own Tick
        /// handler in OnLoad and removes it in OnUnload, and the timer keeps a bar reachable while
        /// that handler stays attached.
        /// </summary>
        private static readonly DispatcherTimer s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
        {
            Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs),
            IsEnabled = true
        };

        /// <summary>
        /// Copied from LazyUpdate in OnLazyUpdateChanged. When true, CheckDisplayUpdate defers
        /// small fill changes instead of writing each one.
        /// </summary>
        private bool m_lazyUpdate_messageRecvd = false;
        /// <summary>
        /// The last fill proportion read from m_signalLevel, kept so the next redraw can measure
        /// how far it jumped.
        /// </summary>
        private double m_currentSignalDisplayProportion;
        /// <summary>
        /// Holds the fill height in whole pixels, not a fraction. Only a change in this value can
        /// mark the fill for an update.
        /// </summary>
        private double m_currentSignalDisplayFraction;
        /// <summary>
        /// Set when the pending fill height must be written on this redraw, and cleared once it has
        /// been written.
        /// </summary>
        private bool m_lazyUpdate_messageLost;
        /// <summary>
        /// Set to zero when the bar or its info changes, so the next pending change passes the
        /// timeout check at once.
        /// </summary>
        private long m_lazyUpdate_LastSignalDisplayUpdateTicks;
        /// <summary>
        /// Counts pixel changes deferred since the last write. Once it passes 4, the next change
        /// forces a write.
        /// </summary>
        private int m_lazyUpdate_AdditionalSkips;
        /// <summary>
        /// The inner height of the meter element in device-independent units. It stays 0 until the
        /// first size change, and until then every fill and peak offset clamps to 0.
        /// </summary>
        private double m_height;

        /// <summary>
        /// A private copy of SingleMeterBars that BarNo indexes into.
        /// </summary>
        private List<MeterFormatConverter.SingleMeterBarInfo> m_infoIn = new List<MeterFormatConverter.SingleMeterBarInfo>();
        /// <summary>
        /// Mirrors PeakHoldVisibility. Its default of true matches that property's default of
        /// Visible.
        /// </summary>
        private bool m_useHoldColour = true;

        /// <summary>
        /// Cached margin for the peak indicator. Left and right stay at 2, and only Bottom changes.
        /// Because Thickness is a struct, assigning it to Margin copies the current value.
        /// </summary>
        private Thickness m_lastOverloadThickness = new Thickness(2, 0, 2, 0);
        #region Properties

        /// <summary>
        /// Returns the number of Stopwatch ticks in 0.2 seconds, so it can be compared directly
        /// with TimeSinceLastSignalDisplayUpdateTicks.
        /// </summary>
        private static double LazyUpdateTimeoutMilliseconds
        {
            // 0.2 seconds
            get { return Stopwatch.Frequency * 0.2; }
        }     

        /// <summary>
        /// Elapsed Stopwatch ticks since the fill height was last written. After the timestamp is
        /// reset to zero, this equals the raw timestamp, which is far above the timeout.
        /// </summary>
        public double TimeSinceLastSignalDisplayUpdateTicks
        {
            get 
            {
                return Stopwatch.GetTimestamp() - m_lazyUpdate_LastSignalDisplayUpdateTicks; 
            }
        }

        /// <summary>
        /// True when a write was forced, or when changes are pending and at least 0.2 s has passed
        /// since the last write. A pending change is therefore written on a later redraw even if
        /// the level has stopped moving.
        /// </summary>
        public bool FlaggedForSignalDisplayUpdate
        {
            get
            {
                return m_lazyUpdate_messageLost ||
                    (m_lazyUpdate_AdditionalSkips > 0 &&
                     TimeSinceLastSignalDisplayUpdateTicks > LazyUpdateTimeoutMilliseconds);
            }
        }

        /// <summary>
        /// Gets or sets the bar number of the meter.
        /// </summary>
        public int BarNo
        {
            get
            {
                return (int)GetValue(BarNoProperty);
            }
            set
            {
                SetValue(BarNoProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the list of bar info objects for the meter bar control.
        /// </summary>
        public List<MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get
            {
                return (List<MeterFormatConverter.SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty);
            }
            set
            {
                SetValue(SingleMeterBarsProperty, value);
            }
        }

        public bool LargeScale
        {
            get
            {
                return (bool)GetValue(LargeScaleProperty);
            }
            set
            {
                SetValue(LargeScaleProperty, value);
            }
        }

        /// <summary>
        /// Has no public setter. CheckOverload writes the dependency property itself whenever the
        /// displayed overload state changes.
        /// </summary>
        public bool Overload
        {
            get
            {
                return (bool)GetValue(OverloadProperty);
            }
        }

        public Visibility PeakHoldVisibility
        {
            get
            {
                return (Visibility)GetValue(PeakHoldVisibilityProperty);
            }
            set
            {
                this.SetValue(PeakHoldVisibilityProperty, value);
            }
        }

        public bool ShowOverload
        {
            get
            {
                return (bool)GetValue(ShowOverloadProperty);
            }
            set
            {
                this.SetValue(ShowOverloadProperty, value);
            }
        }

        public bool LazyUpdate
        {
            get
            {
                return (bool)GetValue(LazyUpdateProperty);
            }
            set
            {
                this.SetValue(LazyUpdateProperty, value);
            }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Starts with the small signal scale, matching the default LargeScale of false, before the
        /// XAML elements are created.
        /// </summary>
        public SignalMeterBar()
        {
            m_signalLevel.SetMeterDisplayType(MeterDisplayType.SignalSmall);

            this.InitializeComponent();
        }

        #endregion Constructors

        #region Event handling

        /// <summary>
        /// Actions to be performed when this meter bar is resized to
        /// update the inner height.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            
            // Reads the height of the inner meter element, because fill and peak positions are
            // scaled against it. The bar is redrawn straight away for the new height.
            m_height = meter.ActualHeight;
            UpdateSignalMeterFill();
        }

        /// <summary>
        /// Handler of the bar no property changed event.
        /// </summary>
        static void ProcessBarNoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SignalMeterBar)d).OnBarNoChanged();
        }

        /// <summary>
        /// Reselects this bar's entry from the current list. If BarNo is out of range, the bar
        /// collapses and keeps its previous label and level.
        /// </summary>
        private void OnBarNoChanged()
        {
            UpdateMeterInfo();

            MeterFormatConverter.SingleMeterBarInfo singleMeterInfo = m_signalLevel.MeterInfo;
            if (singleMeterInfo == null)
            {
                this.Visibility = Visibility.Collapsed;
                return;
            }

            // Clearing the timestamp lets the first change after a switch skip the lazy timeout.
            m_lazyUpdate_LastSignalDisplayUpdateTicks = 0;
            label.Text = singleMeterInfo.Label;
            m_signalLevel.Reset();
            UpdateSignalMeterFill();
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Handler of the meter bar info changed event.
        /// </summary>
        private static void ProcessMeterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SignalMeterBar)d).OnSingleMeterBarsChanged();
        }

        /// <summary>
        /// Handler of the switch scale changed event.
        /// </summary>
        private static void ProcessScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SignalMeterBar)d).OnMeterScaleChanged();
        }

        /// <summary>
        /// Only records whether the peak indicator should be positioned. The indicator moves on the
        /// next redraw, and while hold is hidden its margin stops being updated.
        /// </summary>
        private void UpdateOverload()
        {
            m_useHoldColour = PeakHoldVisibility == Visibility.Visible;
        }

        private static void ProcessPeakHoldVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SignalMeterBar)d).UpdateOverload();
        }

        /// <summary>
        /// Handler of the switch lazy update changed event.
        /// </summary>
        private static void ProcessLazyUpdateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SignalMeterBar)d).OnLazyUpdateChanged();
        }

        /// <summary>
        /// Changing LazyUpdate takes effect from the next redraw. Any skip count already built up
        /// is kept.
        /// </summary>
        private void OnLazyUpdateChanged()
        {
            m_lazyUpdate_messageRecvd = LazyUpdate;
        }

        #endregion Event handling

        #region Event signalling

        /// <summary>
        /// Performs the required actions when the meter info has
        /// changed.
        /// </summary>
        private void OnSingleMeterBarsChanged()
        {
            // The property callback fires only when a different list is assigned, so later edits
            // to the same list instance are not seen here. A null list empties the copy, and the
            // bar then collapses.
            m_infoIn.Clear();

            if (SingleMeterBars != null)
            {
                m_infoIn.AddRange(SingleMeterBars);
            }
            
            UpdateMeterInfo();

            MeterFormatConverter.SingleMeterBarInfo singleMeterInfo = m_signalLevel.MeterInfo;
            if (singleMeterInfo == null)
            {
                this.Visibility = Visibility.Collapsed;
                return;
            }

            m_lazyUpdate_LastSignalDisplayUpdateTicks = 0;

            label.Text = singleMeterInfo.Label;
            m_signalLevel.Reset();
            UpdateSignalMeterFill();

            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Performs the required actions when the meter scale has
        /// changed.
        /// </summary>
        private void OnMeterScaleChanged()
        {
            // Switches scale but keeps the current level and meter info, then redraws at the new
            // scale.
            m_signalLevel.SetMeterDisplayType(LargeScale ? MeterDisplayType.SignalLarge : MeterDisplayType.SignalSmall);
            UpdateSignalMeterFill();
        }

        #endregion Event signalling

        #region Operations

        /// <summary>
        /// Picks the entry at BarNo only when it lies in 0..Count-1, and otherwise sets null. For
        /// example, BarNo 3 with three entries gives null.
        /// </summary>
        private void UpdateMeterInfo()
        {
            int barNo = BarNo;
            m_signalLevel.MeterInfo = barNo >= 0 && barNo < m_infoIn.Count ? m_infoIn[barNo] : null;
        }

        /// <summary>
        /// Handle the timer tick event to refresh the signal level
        /// and update the meter display.
        /// </summary>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            // Bars that are collapsed, hidden or outside a visible tree are neither refreshed nor
            // redrawn.
            if (!IsVisible)
            {
                return;
            }
         
            m_signalLevel.Refresh();
            UpdateSignalMeterFill();
        }

        /// <summary>
        /// Scales the proportion by the height, clamps it to 0..height-1 and rounds up. With a
        /// height of 100, a proportion of 0.503 gives 50.3, which becomes 51. A proportion of 1.2
        /// gives 120, which is clamped to 99. A height below 1 always gives 0.
        /// </summary>
        private double CalculateSignalDisplayFractionFromProportion()
        {
            double signalDisplayPath = m_currentSignalDisplayProportion * m_height;
            if (signalDisplayPath > m_height - 1)
            {
                signalDisplayPath = m_height - 1;
            }
            if (signalDisplayPath < 0)
            {
                signalDisplayPath = 0;
            }
            return Math.Ceiling(signalDisplayPath);
        }

        /// <summary>
        /// In lazy mode, deferred pixel changes add to the skip count, and a jump above 5% or a
        /// count above 4 forces a write. Tracing from a skip count of 0: five small changes raise
        /// the count to 5 without a write, unless 0.2 s has passed. The sixth resets it, forces the
        /// write, and the count returns to 0. Outside lazy mode, every pixel change is written at
        /// once.
        /// </summary>
        private void CheckDisplayUpdate()
        {
            double prevDisplayProportion = m_currentSignalDisplayProportion;
            m_currentSignalDisplayProportion = m_signalLevel.SignalMeterFillProportion;
            double signalDisplayFraction = CalculateSignalDisplayFractionFromProportion();
            if (Math.Abs(signalDisplayFraction - m_currentSignalDisplayFraction) > double.Epsilon)
            {
                m_currentSignalDisplayFraction = signalDisplayFraction;
                if (m_lazyUpdate_messageRecvd)
                {
                    // The count is incremented even after being reset, so it reads 1 here. It goes
                    // back to 0 only because the forced write below clears it.
                    if (m_lazyUpdate_AdditionalSkips > 4 || Math.Abs(prevDisplayProportion - m_currentSignalDisplayProportion) > LazyUpdateProportionChangeThreshold)
                    {
                        m_lazyUpdate_AdditionalSkips = 0;
                        m_lazyUpdate_messageLost = true;
                    }
                    m_lazyUpdate_AdditionalSkips++;
                }
                else
                {
                    m_lazyUpdate_messageLost = true;
                }
            }            

            if (FlaggedForSignalDisplayUpdate)
            {
                meterFill.Height = m_currentSignalDisplayFraction;
                m_lazyUpdate_LastSignalDisplayUpdateTicks = Stopwatch.GetTimestamp();
                m_lazyUpdate_AdditionalSkips = 0;
                m_lazyUpdate_messageLost = false;
            }
        }

        private void CheckPeakIndicatorDisplayUpdate()
        {
            if (m_useHoldColour)
            {
                // The peak offset is the peak proportion times the height, minus one pixel, with
                // negative results clamped to 0. With a height of 100 and a peak of 0.5, the
                // bottom margin becomes 49.
                double peakIndicatorOffset = m_signalLevel.PeakMeterFillProportion * m_height - 1;

                if (peakIndicatorOffset < 0)
                {
                    peakIndicatorOffset = 0;
                }

                // Margin is reassigned only when the offset actually moves, so a steady peak
                // causes no layout work.
                if (Math.Abs(m_lastOverloadThickness.Bottom - peakIndicatorOffset) > double.Epsilon)
                {
                    m_lastOverloadThickness.Bottom = peakIndicatorOffset;
                    peakIndicator.Margin = m_lastOverloadThickness;
                }
            }
        }

        /// <summary>
        /// The overload marks show only when the level reports an overload and ShowOverload is set.
        /// The label turns maroon while they show and white otherwise. Each property is written
        /// only when its value would change.
        /// </summary>
        private void CheckOverload()
        {
            bool showOverload = m_signalLevel.IsOverloaded && ShowOverload;
            if (showOverload)
            {
                overload.Visibility = Visibility.Visible;
                overloadGlow.Visibility = Visibility.Visible;
                if (label.Foreground != Brushes.Maroon)
                {
                    label.Foreground = Brushes.Maroon;
                }
            }
            else
            {
                // The glow is hidden together with the overload mark, and is never checked on its
                // own.
                if (overload.Visibility != System.Windows.Visibility.Hidden) 
                {
                    overload.Visibility = Visibility.Hidden;
                    overloadGlow.Visibility = Visibility.Hidden;
                }

                if (label.Foreground != Brushes.White)
                {
                    label.Foreground = Brushes.White;
                }
            }

            // The Overload property is written only when the displayed state changes, so bindings
            // to it see no redundant change notifications.
            if (Overload != showOverload)
            {
                SetValue(OverloadProperty, showOverload);
            }
        }

        /// <summary>
        /// Update the fill height of this meter bar. The fill
        /// is the part of the bar that indicates the signal level.
        /// </summary>
        private void UpdateSignalMeterFill()
        {
            // The peak and overload steps do not depend on whether the fill height was written on
            // this pass.
            CheckDisplayUpdate();
            CheckPeakIndicatorDisplayUpdate();
            CheckOverload();            
        }

        #endregion Operations

        #region WireUp

        /// <summary>
        /// Each load adds one Tick handler and starts the level from a reset state, so a reused bar
        /// does not show a stale level.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
            }
            m_signalLevel.Reset();
            UpdateSignalMeterFill();
        }

        /// <summary>
        /// Detaches this instance from the shared timer. The timer itself keeps running for any
        /// other bars that are still loaded.
        /// </summary>
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
            }
        }

        #endregion WireUp    
    }
}
