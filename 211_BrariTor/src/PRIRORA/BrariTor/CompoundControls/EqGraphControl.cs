/*
 * Code-behind for a graph control whose elements come from its XAML; it exposes grid and plot
 * colours, a scale flag and a simple-display switch. Setting PlotColor forwards the brush to both
 * the active and the master plot element through a property-changed callback, while SimpleDisplay
 * toggles the six scale labels directly. Both depend on the named XAML elements, so they work only
 * after the constructor's InitializeComponent call has created them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using PRIRORA.WpfCustomControls;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.RaveViewModel;
using PRIRORA.ScreenAssigner;
using PRIRORA.Effects.ViewModel;

namespace PRIRORA.BrariTor.CompoundControls
{
	/// <summary>
	/// Interaction logic for EqGraphControl.xaml
	/// </summary>
	public partial class EqGraphControl : UserControl
	{
		/// <summary>
		/// Backing store for SimpleDisplay, which is a plain field, so unlike the dependency
		/// properties below it cannot be bound, styled or animated.
		/// </summary>
		private bool simpleDisplay;

		public EqGraphControl()
		{
			this.InitializeComponent();
		}

		#region Dependency Properties for XAML
		public static readonly DependencyProperty GridColorProperty =
		  DependencyProperty.Register("GridColor", typeof(Brush), typeof(EqGraphControl), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnGridColorPropertyChanged));
		public static readonly DependencyProperty ShowScaleProperty =
		  DependencyProperty.Register("ShowScale", typeof(bool), typeof(EqGraphControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public static readonly DependencyProperty PlotColorProperty =
		  DependencyProperty.Register("PlotColor", typeof(Brush), typeof(EqGraphControl), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPlotColorPropertyChanged));

        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            EqGraphControl d = (EqGraphControl)source;
        }

        // CLR Property Wrapper
        public Brush GridColor
		{
			get { return (Brush)GetValue(GridColorProperty); }
			set { SetValue(GridColorProperty, value); }
		}

		public bool ShowScale
		{
			get { return (bool)GetValue(ShowScaleProperty); }
			set { SetValue(ShowScaleProperty, value); }
		}

        /// <summary>
        /// WPF calls this only when the value actually changes, so the transparent default is never
        /// pushed. The plot elements keep their own PlotColour until PlotColor is first set to a
        /// different brush.
        /// </summary>
        private static void OnPlotColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            EqGraphControl d = (EqGraphControl)source;
            d.activeMasterPlot.PlotColour = d.PlotColor;
            d.masterPlot.PlotColour = d.PlotColor;
        }

        // CLR Property Wrapper
        public Brush PlotColor
		{
			get { return (Brush)GetValue(PlotColorProperty); }
			set { SetValue(PlotColorProperty, value); }
		}

        public bool SimpleDisplay
        {
            get { return simpleDisplay; }
            set
            {
                simpleDisplay = value;
                // Hidden, not Collapsed, keeps the labels' layout space, so the graph does not
                // resize when the mode is switched.
                scaleLabel6.Visibility = scaleLabel4.Visibility = scaleLabel5.Visibility = scaleLabel3.Visibility = scaleLabel2.Visibility = scaleLabel1.Visibility = simpleDisplay ? Visibility.Hidden : Visibility.Visible;
            }
        }
        #endregion
    }
}
