/*
 * A WPF meter bar control that hands its drawing to a CompressorMeterBarVisualHostInterface and
 * forwards its own state to it. A derived class must first call InitialiseHostedVisuals or
 * AddBarMaskHandler. Each of these builds the host interface for the current DisplayType and hooks
 * Loaded, Unloaded and IsVisibleChanged, and the change, resize and load callbacks all dereference
 * that interface. After that, changes to SingleMeterBars, MeterOrientation and DisplayType are
 * pushed to the host as they happen, and each resize resends the dimensions and the mask brush.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public class CompressorMeterBar : MeterBarControl
    {
        #region fields

        /// <summary>
        /// Created by CreateVisualHostInterface and null until a derived class calls one of the two
        /// protected setup methods below.
        /// </summary>
        protected CompressorMeterBarVisualHostInterface m_barVisualHostInterface;

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty SingleMeterBarsProperty =
           DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>), typeof(CompressorMeterBar), new PropertyMetadata(OnSingleMeterBarsChanged));


        /// <summary>
        /// Only stored; this class has no change callback that passes it on to the host interface.
        /// </summary>
        public static readonly DependencyProperty PlotMaskLengthProperty =
            DependencyProperty.Register("PlotMaskLength", typeof(double), typeof(CompressorMeterBar), new PropertyMetadata(0.0));


        public static readonly DependencyProperty MeterOrientationProperty =
           DependencyProperty.Register("MeterOrientation", typeof(Orientation), typeof(CompressorMeterBar), new PropertyMetadata(Orientation.Vertical, OnMeterOrientationChanged));


        public static readonly DependencyProperty DisplayTypeProperty =
            DependencyProperty.Register("DisplayType", typeof(MeterDisplayType), typeof(CompressorMeterBar), new PropertyMetadata(MeterDisplayType.CompressorSmall, OnDisplayTypeChanged));

        #endregion

        #region construction

        public CompressorMeterBar() : base()
        { }

        /// <summary>
        /// Builds the host interface and gives it the wrapper whose visuals it will manage; this
        /// has to happen before any property change or resize reaches the callbacks that use the
        /// interface.
        /// </summary>
        protected void InitialiseHostedVisuals(VisualWrapper wrapper)
        {
            CreateVisualHostInterface();
            m_barVisualHostInterface.InitialiseHostedVisuals(wrapper);
        }

        /// <summary>
        /// Builds the host interface and registers the handler for bar mask updates with it.
        /// </summary>
        protected void AddBarMaskHandler(IHandlesMeterBarUpdates handler)
        {
            CreateVisualHostInterface();
            m_barVisualHostInterface.SetMaskUpdateHandler(handler);
        }

        #endregion

        #region validation

        /// <summary>
        /// Subscribes the load, unload and visibility handlers and builds the host with the
        /// DisplayType value current at that moment; a later DisplayType change reaches the host
        /// through SetMeterDisplayType instead.
        /// </summary>
        private void CreateVisualHostInterface()
        {
            Loaded += OnLoad;
            Unloaded += OnUnload;
            IsVisibleChanged += OnIsVisibleChanged;

            m_barVisualHostInterface = new CompressorMeterBarVisualHostInterface(DisplayType);
        }

        #endregion

        #region properties

        private static void OnSingleMeterBarsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CompressorMeterBar)d).UpdateSingleMeterBars();
        }

        private void UpdateSingleMeterBars()
        {
            // A null or empty list collapses the control so no bar area is laid out; the host is
            // not called, so it keeps whatever bar info it had before.
            if (SingleMeterBars == null || SingleMeterBars.Count == 0)
            {
                Visibility = Visibility.Collapsed;
                return;
            }

            // ToArray gives the host a separate array, so later additions to the bound list don't
            // reach it until the property itself changes again.
            m_barVisualHostInterface.SetMeterBarInfo(SingleMeterBars.ToArray());

            Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        public double PlotMaskLength
        {
            get { return (double)GetValue(PlotMaskLengthProperty); }
            set { SetValue(PlotMaskLengthProperty, value); }
        }


        public Orientation MeterOrientation
        {
            get { return (Orientation)GetValue(MeterOrientationProperty); }
            set { SetValue(MeterOrientationProperty, value); }
        }

        protected virtual void OnMeterOrientationPropertyChanged()
        {
            m_barVisualHostInterface.SetOrientation(MeterOrientation);
        }

        private static void OnMeterOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CompressorMeterBar)d).OnMeterOrientationPropertyChanged();
        }


        public MeterDisplayType DisplayType
        {
            get { return (MeterDisplayType)GetValue(DisplayTypeProperty); }
            set { SetValue(DisplayTypeProperty, value); }
        }

        private static void OnDisplayTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CompressorMeterBar)d).UpdateDisplayType();
        }

        private void UpdateDisplayType()
        {
            m_barVisualHostInterface.SetMeterDisplayType(DisplayType);
        }

        #endregion

        #region render update

        /// <summary>
        /// Each resize resends the actual width and height and a freshly built mask brush, so the
        /// host draws against the new bounds.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            m_barVisualHostInterface.SetMeterDimensions(ActualWidth, ActualHeight);
            m_barVisualHostInterface.SetBarMaskBrush(GetBarMaskBrush());
        }

        Brush GetBarMaskBrush()
        {
            // BackgroundBrush takes precedence when set, otherwise the control's Background is
            // used; GetAsFrozen hands over a frozen copy that can no longer be modified and can be
            // read from other threads.
            return (Brush)(BackgroundBrush ?? Background).GetAsFrozen();
        }

        #endregion

        #region control load/unload

        /// <summary>
        /// Load and unload both pass the current IsLoaded flag rather than a fixed value, so the
        /// host sees whatever state WPF reports at that moment.
        /// </summary>
        protected virtual void OnLoad(object sender, RoutedEventArgs e)
        {
            m_barVisualHostInterface.SetIsLoaded(IsLoaded);
        }

        protected virtual void OnUnload(object sender, RoutedEventArgs e)
        {
            m_barVisualHostInterface.SetIsLoaded(IsLoaded);
        }
        #endregion

        #region control visible/invisible

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            m_barVisualHostInterface.SetIsVisible(IsVisible);
        }

        #endregion
    }
}
