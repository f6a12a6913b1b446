/*
 * Meter bar control that forwards WPF property and lifecycle changes to a visual host object,
 * which draws onto meterCanvas. The constructor loads the XAML, then creates the host and hands it
 * the canvas. After that, assigning SingleMeterBars either pushes the bar data to the host or
 * collapses the control when there is nothing to show. BarBrush changes push a frozen brush, and
 * size changes push the new dimensions. The Loaded, Unloaded and visibility handlers keep the
 * host's loaded and visible flags in step with the control.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for AutoMixMeterBar.xaml
    /// </summary>
    public partial class AutoMixMeterBar : MeterBarControl
    {
        /// <summary>
        /// Receives every display update from this control; it is assigned once in the constructor
        /// and is still null while InitializeComponent is running.
        /// </summary>
        private readonly AutoMixMeterBarVisualHostInterface visualHostInterface;

        #region Public Properties for binding

        public AutoMixMeterBar()
        {
            InitializeComponent();
            // The host is created after InitializeComponent so that meterCanvas already exists
            // when it is passed to InitialiseHostedVisuals.
            visualHostInterface = new AutoMixMeterBarVisualHostInterface();
            visualHostInterface.InitialiseHostedVisuals(meterCanvas);
        }


        public Brush BarBrush
        {
            get { return (Brush)GetValue(BarBrushProperty); }
            set { SetValue(BarBrushProperty, value); }
        }

        /// <summary>
        /// Defaults to null; the callback reaches the host only once the host field exists.
        /// </summary>
        public static readonly DependencyProperty BarBrushProperty =
            DependencyProperty.Register("BarBrush", typeof(Brush), typeof(AutoMixMeterBar),
            new PropertyMetadata(null, new PropertyChangedCallback(OnBarBrushPropertyChangedCallback)));

        private static void OnBarBrushPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs dependancyPropertyChangedEventArgs)
        {
            AutoMixMeterBar bar = (AutoMixMeterBar)d;
            // The null check is needed because a BarBrush set from the XAML fires this callback
            // inside InitializeComponent, before the host field is assigned. A null BarBrush is
            // ignored; otherwise the host gets a frozen copy of it.
            if (bar.BarBrush != null)
                bar.visualHostInterface?.SetMeterBarBackgroundBrush((Brush)bar.BarBrush.GetAsFrozen());
        }
        


        public MeterDisplayType DisplayType
        {
            get { return (MeterDisplayType)GetValue(DisplayTypeProperty); }
            set { SetValue(DisplayTypeProperty, value); }
        }
        /// <summary>
        /// Defaults to dBFS and has no change callback, so changing it does not by itself send
        /// anything to the host.
        /// </summary>
        public static readonly DependencyProperty DisplayTypeProperty =
            DependencyProperty.Register("DisplayType", typeof(MeterDisplayType), typeof(AutoMixMeterBar),
            new PropertyMetadata(MeterDisplayType.dBFS));

        /// <summary>
        /// Collapsed is used rather than Hidden, so a bar with no data also takes no layout space.
        /// Otherwise the host receives an array copy of the list, for example two entries become a
        /// two-element array, and the control is shown again.
        /// </summary>
        private void NavigateGroup()
        {
            if (SingleMeterBars == null || SingleMeterBars.Count == 0)
            {
                this.Visibility = Visibility.Collapsed;
            }
            else
            {
                visualHostInterface.SetMeterBarInfo(SingleMeterBars.ToArray());
                this.Visibility = Visibility.Visible;
            }
        }

        public List<MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<MeterFormatConverter.SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        /// <summary>
        /// WPF compares the old and new value before calling this callback, and a List compares by
        /// reference, so adding to the same list does not refresh the host; a new list must be
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars", typeof(List<PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo>), typeof(AutoMixMeterBar), new PropertyMetadata(
                new PropertyChangedCallback((bar, ev) => 
                {
                    ((AutoMixMeterBar)bar).NavigateGroup();
                })
            ));


        /// <summary>
        /// The base handler runs first; the host then gets the actual rendered width and height.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            this.visualHostInterface.SetMeterDimensions(this.ActualWidth, this.ActualHeight);
        }

        /// <summary>
        /// Passes the control's current IsVisible rather than the event's value, so the host always
        /// gets the state as it is now.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            visualHostInterface.SetIsVisible(this.IsVisible);
        }

        /// <summary>
        /// Both brushes are re-sent here as frozen, unmodifiable copies. This covers a BarBrush
        /// that was set from XAML before the host existed, when its callback skipped the host.
        /// </summary>
        private void Bar_Loaded(object sender, RoutedEventArgs e)
        {
            visualHostInterface.SetIsLoaded(this.IsLoaded);
            visualHostInterface.SetBarMaskBrush((Brush)this.BackgroundBrush.GetAsFrozen());
            visualHostInterface.SetMeterBarBackgroundBrush((Brush)this.BarBrush.GetAsFrozen());
        }

        /// <summary>
        /// IsLoaded is read rather than assumed, so the host's flag simply follows the control.
        /// </summary>
        private void Bar_Unloaded(object sender, RoutedEventArgs e)
        {
            visualHostInterface.SetIsLoaded(this.IsLoaded);
        }

        #endregion

        #region Private methods


        #endregion
    }
}
