/*
 * Code-behind for a WPF user control that loads its XAML layout and exposes a bindable boolean
 * ZoomMode dependency property, false by default.
 */
namespace OverviewScreen {
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Logique d'interaction pour OverviewMeterView.xaml
	/// </summary>
	public partial class OverviewMeterView : UserControl {

		public OverviewMeterView() {
			InitializeComponent();
		}

		/// <summary>
		/// The registered name "ZoomMode" must match the wrapper property, since XAML and bindings
		/// resolve it by that string.
		/// </summary>
		public static readonly DependencyProperty ZoomModeProperty = DependencyProperty.Register("ZoomMode", typeof(bool), typeof(OverviewMeterView), new PropertyMetadata(false));
		public bool ZoomMode {
			get { return (bool)GetValue(ZoomModeProperty); }
			set { SetValue(ZoomModeProperty, value); }
		}
	}
}
