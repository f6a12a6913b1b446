/*
 * Provides a needle meter control whose needle angle follows the level of the first entry in
 * SelriFenInfo. A MeteredValue reads that level with linear-to-dB conversion. A static
 * DispatcherTimer, shared by every instance, ticks every 8 ms and calls Refresh, which rereads the
 * level and turns the needle while the control is visible. Instances attach to the timer when
 * loaded or made visible and detach when unloaded or hidden. Resizing the container repositions
 * the needle bodies relative to its centre.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.Meters;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Meter Needle control showing the level of a selrifen.
    /// </summary>
    public partial class MeterNeedle : MeterBarControl
    {
        protected readonly MeteredValue m_signalLevel;

        public static readonly DependencyProperty MeterTableMaxAngleProperty =
             DependencyProperty.Register("MeterTableMaxAngle", typeof(double), typeof(MeterNeedle), new PropertyMetadata(45.0));

        public static readonly DependencyProperty MeterTableMinAngleProperty =
             DependencyProperty.Register("MeterTableMinAngle", typeof(double), typeof(MeterNeedle), new PropertyMetadata(-45.0));

        /// <summary>
        /// Changing the list rebinds the metered value to the list's first entry, resets it and
        /// redraws the angle.
        /// </summary>
        public static readonly DependencyProperty SelriFenInfoProperty =
            DependencyProperty.Register("SelriFenInfo", typeof(List<MeterFormatConverter.SingleMeterBarInfo>), typeof(MeterNeedle),
                                        new PropertyMetadata(null, (_, __) => ((MeterNeedle)_).UpdateSelriFen()));

        public static readonly DependencyProperty NeedleBrushProperty =
            DependencyProperty.Register("NeedleBrush", typeof(Brush), typeof(MeterNeedle), new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty ScaleTypeProperty =
            DependencyProperty.Register("ScaleType", typeof(MeterDisplayType), typeof(MeterNeedle));

        /// <summary>
        /// One timer serves every needle and is created running, except in the designer, where it
        /// is null; each handler checks for that null. Send priority puts its ticks ahead of normal
        /// dispatcher work.
        /// </summary>
        private static readonly DispatcherTimer s_refreshTimer = !ProcessUtil.IsInDesignMode ? new DispatcherTimer(DispatcherPriority.Send)
        {
            Interval = TimeSpan.FromMilliseconds(8),
            IsEnabled = true
        } : null;


        public MeterNeedle()
        {
            InitializeComponent();

            m_signalLevel = new MeteredValue() { ConversionMethod = MeteredValue.SlotValueConversionMethod.LinearToDb };
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            IsVisibleChanged += OnIsVisibleChanged;

            Container.SizeChanged += NeedleSizeChanged;
            Needle.Angle = MeterTableMinAngle; // Set the Needle to the minimum as you start at no signal
            StandardNeedle.Angle = MeterTableMinAngle; // Set the Needle to the minimum as you start at no signal
        }

        public double MeterTableMaxAngle
        {
            get => (double)GetValue(MeterTableMaxAngleProperty);
            set => SetValue(MeterTableMaxAngleProperty, value);
        }

        public double MeterTableMinAngle
        {
            get => (double)GetValue(MeterTableMinAngleProperty);
            set => SetValue(MeterTableMinAngleProperty, value);
        }

        public List<MeterFormatConverter.SingleMeterBarInfo> SelriFenInfo
        {
            get => (List<MeterFormatConverter.SingleMeterBarInfo>)GetValue(SelriFenInfoProperty);
            set => SetValue(SelriFenInfoProperty, value);
        }

        public Brush NeedleBrush
        {
            get => (Brush)GetValue(NeedleBrushProperty);
            set => SetValue(NeedleBrushProperty, value);
        }

        public MeterDisplayType ScaleType
        {
            get => (MeterDisplayType)GetValue(ScaleTypeProperty);
            set => SetValue(ScaleTypeProperty, value);
        }

        private void NeedleSizeChanged(object sender, EventArgs e)
        {
            var h = Container.ActualHeight;
            var w = Container.ActualWidth;
            AdjustNeedleSize(h, w);
        }

        /// <summary>
        /// Places both needle bodies' top-left at the container's centre, makes them half the
        /// container's height, and sets the rotation centre to x 0 and y equal to that half height.
        /// For a container 100 wide and 200 high this gives left 50, top 100, body height 100 and
        /// CenterY 100.
        /// </summary>
        protected virtual void AdjustNeedleSize(double containerHeight, double containerWidth)
        {
            NeedleBody.SetValue(Canvas.LeftProperty, containerWidth / 2);
            NeedleBody.SetValue(Canvas.TopProperty, containerHeight / 2);
            StandardNeedleBody.SetValue(Canvas.LeftProperty, containerWidth / 2);
            StandardNeedleBody.SetValue(Canvas.TopProperty, containerHeight / 2);

            StandardNeedleBody.Height = NeedleBody.Height = (containerHeight / 2);
            Needle.CenterY = StandardNeedle.CenterY = containerHeight / 2;
            Needle.CenterX = StandardNeedle.CenterX = 0; // Center on rotation point, so it won't flip
        }

        protected virtual void UpdateAngle()
        {
            // With no meter bound, the needle keeps its last angle.
            if (m_signalLevel.MeterInfo != null)
            {
                var value = MeterTableScale.GetMeterFill(m_signalLevel.Value, ScaleType);
                // Maps the fill fraction linearly onto the angle range. With the defaults of −45°
                // and 45°, a fill of 0.25 gives −45 + 0.25 × 90 = −22.5°.
                Needle.Angle = MeterTableMinAngle + (value * (MeterTableMaxAngle - MeterTableMinAngle));
                StandardNeedle.Angle = MeterTableMinAngle + (value * (MeterTableMaxAngle - MeterTableMinAngle));
            }
        }

        private void Refresh(object sender, EventArgs e)
        {
            // Skips reading the meter while the control is hidden.
            if (IsVisible)
            {
                m_signalLevel.Refresh();
                UpdateAngle();
            }
        }

        private void UpdateSelriFen()
        {
            var sources = SelriFenInfo;
            // A null or empty list leaves MeterInfo null, so UpdateAngle stops moving the needle.
            var curSrc = (sources != null && sources.Count > 0) ? sources[0] : null;
            m_signalLevel.MeterInfo = curSrc;
            m_signalLevel.Reset();

            UpdateAngle();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Reads once straight away so the needle is placed before the first tick.
            m_signalLevel.Refresh();
            UpdateAngle();

            if (s_refreshTimer != null)
            {
                // Detaching before attaching keeps a single subscription even if Loaded fires
                // again after a reload.
                s_refreshTimer.Tick -= Refresh;
                s_refreshTimer.Tick += Refresh;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // The static timer's Tick event holds a reference to each attached control, so
                // detaching here stops ticks for an unloaded control and lets it be released.
                s_refreshTimer.Tick -= Refresh;
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Always detaches first, then reattaches only when visible, so repeated visibility
                // changes never stack handlers.
                s_refreshTimer.Tick -= Refresh;
                if (IsVisible)
                {
                    s_refreshTimer.Tick += Refresh;
                }
            }
        }
    }
}
