/*
 * A WPF meter bar that builds on DawControlSignalMeterBar and sets its lifecycle handlers and a
 * visual host over MeterCanvas when constructed. A Thickness dependency property copies each new
 * value into the base SegmentsSpacing. Overload reports are queued onto the UI dispatcher before
 * they set Overload.
 */
using CxTableIniFile;
using PRIRORA.Controls.Platform;
using PRIRORA.GUIFramework.Assigner.MeterAssigner;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.GUIFramework.Assigner.Meters.Modal;
using PRIRORA.GUIFramework.Common;
using PRIRORA.WpfCustomControls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for LiveDawControlSignalMeterBar.xaml
    /// </summary>
    public partial class LiveDawControlSignalMeterBar : DawControlSignalMeterBar, IHandlesMeterOverloadUpdates
    {
        public LiveDawControlSignalMeterBar()
        {
            DawControlSignalMeterBar.TryCreateStaticBrushes();
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(OnControlLoaded);
            this.Unloaded += new RoutedEventHandler(OnControlUnloaded);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnControlVisibleChanged);

            // This must come after InitializeComponent, because MeterCanvas is a XAML-named
            // element and stays null until then.
            BarVisualHostInterface = new DawSignalMeterBarVisualHostInterface(NumMeterSegments, MeterCanvas, this);
        }

        public static readonly DependencyProperty ZoomModeProperty =
            DependencyProperty.Register("ZoomMode", typeof(bool), typeof(LiveDawControlSignalMeterBar),
                new PropertyMetadata(false));

        /// <summary>
        /// The callback runs only when the value changes, so while it stays at the default
        /// Thickness, SegmentsSpacing is never set from it.
        /// </summary>
        public static readonly DependencyProperty LiveDawControlSegmentsSpacingProperty =
            DependencyProperty.Register("LiveDawControlSegmentsSpacing", typeof(Thickness), typeof(LiveDawControlSignalMeterBar),
                new UIPropertyMetadata(default(Thickness), new PropertyChangedCallback((d, e) =>
                {
                    ((LiveDawControlSignalMeterBar)d).CloseAspect();
                })));


        public bool ZoomMode
        {
            get { return (bool)GetValue(ZoomModeProperty); }
            set { SetValue(ZoomModeProperty, value); }
        }

        public Thickness LiveDawControlSegmentsSpacing
        {
            get { return (Thickness)GetValue(LiveDawControlSegmentsSpacingProperty); }
            set { SetValue(LiveDawControlSegmentsSpacingProperty, value); }
        }

        private void CloseAspect()
        {
            this.SegmentsSpacing = LiveDawControlSegmentsSpacing;
        }
        /// <summary>
        /// ActualWidth and ActualHeight are 0 until layout has run, so an early call gives a 0 by 0
        /// size.
        /// </summary>
        protected override Size GetBarRenderSize()
        {
            return new Size(this.MeterBorder.ActualWidth, this.MeterBorder.ActualHeight);
        }

        #region IHandlesMeterOverloadUpdates

        void IHandlesMeterOverloadUpdates.UpdateOverloadState(bool overload)
        {
            // BeginInvoke returns at once, so the caller may be on any thread and Overload changes
            // later on the UI thread; repeated calls are applied in the order they were queued.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Overload = overload;
            }
            ));
        }

        #endregion IHandlesMeterOverloadUpdates
    }
}
