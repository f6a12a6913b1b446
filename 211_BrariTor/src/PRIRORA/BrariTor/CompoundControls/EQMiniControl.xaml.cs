/*
 * Code-behind for a small user control whose visual tree is built from its XAML by
 * InitializeComponent in the constructor. It adds only a PlotColor brush property that the markup
 * can bind to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using PRIRORA.GUIFramework.Assigner;

namespace PRIRORA.BrariTor.CompoundControls
{
	/// <summary>
	/// Interaction logic for EQMiniControl.xaml
	/// </summary>
	public partial class EQMiniControl : UserControl
	{
		public EQMiniControl()
		{
			this.InitializeComponent();
		}

		#region Dependency Properties for XAML
		/// <summary>
		/// Defaults to a transparent brush and binds two-way unless a binding says otherwise. No
		/// change callback is registered, so nothing in this class reacts when the value changes.
		/// </summary>
		public static readonly DependencyProperty PlotColorProperty =
		  DependencyProperty.Register("PlotColor", typeof(Brush), typeof(EQMiniControl), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		// CLR Property Wrapper
		public Brush PlotColor
		{
			get { return (Brush)GetValue(PlotColorProperty); }
			set { SetValue(PlotColorProperty, value); }
		}
        #endregion
	}
}
