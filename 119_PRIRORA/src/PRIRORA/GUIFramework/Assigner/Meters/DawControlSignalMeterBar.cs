/*
 * A segmented WPF signal meter whose drawing is done by a host interface that a derived class
 * assigns through BarVisualHostInterface. The control pushes its bar info, segment spacing,
 * overload flag, size and load and visibility state to that host. On load, on each resize and on
 * each break-point change it builds one brush per scale label: the overload brush at the top, then
 * the warning, caution or stable brush by comparing the label against the break points. Those four
 * brushes are statics loaded once by TryCreateStaticBrushes, which must run before the first brush
 * update.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public class DawControlSignalMeterBar : MeterBarControl
    {
        /// <summary>
        /// Guards the one-time load of the shared brushes; it is set before loading, so any later
        /// call returns at once.
        /// </summary>
        private static bool s_staticBrushesCreated = false;

        private static Brush s_overloadSegmentBrush;
        private static Brush s_warningSegmentBrush;
        private static Brush s_cautionSegmentBrush;
        private static Brush s_stableSegmentBrush;

        /// <summary>
        /// Assigned by a derived class through BarVisualHostInterface; every update method below
        /// dereferences it.
        /// </summary>
        private DawSignalMeterBarVisualHostInterface m_barHostVisualRef;

        #region Dependecy Properties

        public static readonly DependencyProperty SegmentsSpacingProperty =
           DependencyProperty.Register("SegmentsSpacing", typeof(Thickness), typeof(DawControlSignalMeterBar),
                                       new UIPropertyMetadata(default(Thickness), OnSegmentsSpacingChanged));


        public static readonly DependencyProperty ShowLabelProperty =
            DependencyProperty.Register("ShowLabel", typeof(bool), typeof(DawControlSignalMeterBar), new PropertyMetadata(false));


        public static readonly DependencyProperty SingleMeterBarProperty =
            DependencyProperty.Register("SingleMeterBar", typeof(SingleMeterBarInfo), typeof(DawControlSignalMeterBar),
                                        new PropertyMetadata(OnSingleMeterBarChanged));


        public static readonly DependencyProperty ShowOverloadProperty =
            DependencyProperty.Register("ShowOverload", typeof(bool), typeof(DawControlSignalMeterBar),
                                        new UIPropertyMetadata(false, OnShowOverloadChanged));

        /// <summary>
        /// Only stored; nothing in this class sends it to the host.
        /// </summary>
        public static readonly DependencyProperty OverloadProperty =
        DependencyProperty.Register("Overload", typeof(bool), typeof(DawControlSignalMeterBar), new PropertyMetadata(false));

        #endregion

        #region statics

        /// <summary>
        /// Fills the four static brushes from application resources, using Aqua for any key that
        /// can't be found; because the fields are static, all instances share the same frozen
        /// brushes.
        /// </summary>
        protected static void TryCreateStaticBrushes()
        {
            if (s_staticBrushesCreated == false)
            {
                s_staticBrushesCreated = true;

                s_overloadSegmentBrush = GetFrozenBrushResource("DawMeterRedBrush");
                s_warningSegmentBrush = GetFrozenBrushResource("DawMeterOrangeBrush");
                s_cautionSegmentBrush = GetFrozenBrushResource("DawMeterYellowBrush");
                s_stableSegmentBrush = GetFrozenBrushResource("DawMeterGreenBrush");
            }
        }
        #endregion

        /// <summary>
        /// One segment per label of the DAW scale, so segment i matches DawScaleLabelValues[i] in
        /// UpdateSegmentBrushes.
        /// </summary>
        protected int NumMeterSegments
        {
            get { return MeterScale.DawScaleLabelValues.Count; }
        }

        protected DawSignalMeterBarVisualHostInterface BarVisualHostInterface
        {
            get { return m_barHostVisualRef; }
            set { m_barHostVisualRef = value; }
        }

        #region properties

        public Thickness SegmentsSpacing
        {
            get { return (Thickness)GetValue(SegmentsSpacingProperty); }
            set { SetValue(SegmentsSpacingProperty, value); }
        }

        public bool ShowLabel
        {
            get { return (bool)GetValue(ShowLabelProperty); }
            set { SetValue(ShowLabelProperty, value); }
        }


        public SingleMeterBarInfo SingleMeterBar
        {
            get { return (SingleMeterBarInfo)GetValue(SingleMeterBarProperty); }
            set { SetValue(SingleMeterBarProperty, value); }
        }
        private static void OnSingleMeterBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DawControlSignalMeterBar)d).UpdateSingleMeterBar();
        }
        private void UpdateSingleMeterBar()
        {
            // The host accepts an array of bar infos, so the single bar is wrapped in a
            // one-element array.
            BarVisualHostInterface.SetMeterBarInfo(new[] { SingleMeterBar });
        }

        public bool ShowOverload
        {
            get { return (bool)GetValue(ShowOverloadProperty); }
            set { SetValue(ShowOverloadProperty, value); }
        }

        public bool Overload
        {
            get { return (bool)GetValue(OverloadProperty); }
            set { SetValue(OverloadProperty, value); }
        }

        #endregion

        #region ctor

        public DawControlSignalMeterBar()
        {

        }

        #endregion


        #region segment update

        private static void OnSegmentsSpacingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DawControlSignalMeterBar)d).UpdateSegmentsSpacing();
        }

        private void UpdateSegmentsSpacing()
        {

            BarVisualHostInterface.UpdateSegmentMargin(SegmentsSpacing);
        }

        #endregion

        #region display overload

        private static void OnShowOverloadChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DawControlSignalMeterBar)d).UpdateShowOverload();
        }

        private void UpdateShowOverload()
        {
            // Only the flag goes to the host; the host decides how overload is displayed.
            BarVisualHostInterface.SetDisplayOverload(ShowOverload);
        }

        #endregion

        #region load/unload

        /// <summary>
        /// Subscribes to break-point changes only when a settings viewer exists and the options
        /// enable colour break points; the unload handler tests the same two conditions before
        /// unsubscribing. Brushes are rebuilt on load so that a change made while the control was
        /// unloaded still shows.
        /// </summary>
        protected virtual void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            BarVisualHostInterface.SetIsLoaded(IsLoaded);

            if (RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer != null && Options.Options.HasMeterColourBreakPoints)
            {
                RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.MeterBreakPointsChanged += OnColourChangePointChanged;
            }

            UpdateSegmentBrushes();
        }

        protected virtual void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            BarVisualHostInterface.SetIsLoaded(IsLoaded);

            if (RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer != null && Options.Options.HasMeterColourBreakPoints)
            {
                RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.MeterBreakPointsChanged -= OnColourChangePointChanged;
            }
        }

        private void OnColourChangePointChanged(object sender, System.EventArgs eventArgs)
        {
            // BeginInvoke queues the recolour on this control's dispatcher, so it runs on the UI
            // thread whichever thread raised the event, and only after this handler has returned.
            Dispatcher.BeginInvoke(new System.Action(UpdateSegmentBrushes));
        }

        #endregion

        #region visiblity

        protected void OnControlVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            BarVisualHostInterface.SetIsVisible(IsVisible);
        }

        #endregion

        #region update size change

        /// <summary>
        /// A resize resends the dimensions first and then reapplies spacing and brushes, so the
        /// host lays the segments out for the new size.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            Size sizeToUse = GetBarRenderSize();

            BarVisualHostInterface.SetMeterDimensions(sizeToUse.Width, sizeToUse.Height);
            UpdateSegmentsSpacing();
            UpdateSegmentBrushes();
        }
        /// <summary>
        /// Virtual so a derived control can give a bar area that differs from its full actual size.
        /// </summary>
        protected virtual Size GetBarRenderSize()
        {
            return new Size(ActualWidth, ActualHeight);
        }

        #endregion

        #region updating brushes

        /// <summary>
        /// The break points are read fresh on every call, so a changed setting takes effect at the
        /// next recolour.
        /// </summary>
        private void UpdateSegmentBrushes()
        {
            // Calculate new break points for Warning and Caution display
            bool isWarningBreakPointEnabled = !MeterBreakPointDisplayValues.GetIsWarningBreakPointDisabled();
            bool isCautionBreakPointEnabled = !MeterBreakPointDisplayValues.GetIsCautionBreakPointDisabled();
            double warningBreakPointValue = MeterBreakPointDisplayValues.GetWarningBreakPointDbValue();
            double cautionBreakPointValue = MeterBreakPointDisplayValues.GetCautionBreakPointDbValue();

            var dawScaleLabelValues = MeterScale.DawScaleLabelValues;
            Brush[] segmentBrushes = new Brush[NumMeterSegments];
            for (int i = 0; i < NumMeterSegments; i++)
            {
                Brush targetBrush;

                double segmentLabelValue = dawScaleLabelValues[i];
                // The tests run in order and the first match wins, so warning beats caution.
                // Example with warning at -6 dB and caution at -18 dB: a segment labelled -3 gets
                // the warning brush, -12 the caution brush and -30 the stable brush. With warning
                // disabled, the -3 segment falls through to the caution test instead.
                if (i == 0)
                {
                    // Always overload brush at the top
                    targetBrush = s_overloadSegmentBrush;
                }
                else if (isWarningBreakPointEnabled && segmentLabelValue >= warningBreakPointValue)
                {
                    targetBrush = s_warningSegmentBrush;
                }
                else if (isCautionBreakPointEnabled && segmentLabelValue >= cautionBreakPointValue)
                {
                    targetBrush = s_cautionSegmentBrush;
                }
                else
                {
                    targetBrush = s_stableSegmentBrush;
                }

                segmentBrushes[i] = targetBrush;
            }

            // The host receives NumMeterSegments brushes in scale order, together with a frozen
            // copy of BackgroundBrush.
            BarVisualHostInterface.UpdateSegmentBrushes(segmentBrushes, (Brush)BackgroundBrush.GetAsFrozen());
        }

        #endregion

        private static Brush GetFrozenBrushResource(string resourceKey)
        {
            var brush = (Brush)Application.Current.TryFindResource(resourceKey);
            // A missing resource yields Aqua instead of null, so the segments still get a brush.
            if (brush == null) return Brushes.Aqua;

            // The frozen copy can be shared by all instances through the static fields.
            return (Brush)brush.GetAsFrozen();
        }
    }
}
