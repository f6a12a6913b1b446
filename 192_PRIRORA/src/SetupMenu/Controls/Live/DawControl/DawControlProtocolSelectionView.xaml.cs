/*
 * Code-behind for a view that adds one BorderColor brush property, registered as a dependency
 * property so XAML can set, style or bind it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.Assigner;
using System.Windows.Media;
using System.Windows.Threading;

namespace PRIRORA.SetupMenu.Controls.Live.DawControl
{
	/// <summary>
	/// Interaction logic for DawControlProtocolSelectionView.xaml
	/// </summary>
	public partial class DawControlProtocolSelectionView
	{
		public DawControlProtocolSelectionView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Defaults to null, so no brush is set until a caller supplies one; no change callback is
		/// registered, so setting it runs no code in this class.
		/// </summary>
		public static readonly DependencyProperty BorderColorProperty = DependencyProperty.Register("BorderColor", typeof(SolidColorBrush), typeof(DawControlProtocolSelectionView), new PropertyMetadata(null));

		/// <summary>
		/// WPF bindings and styles call GetValue and SetValue directly, so logic added to these
		/// accessors would be bypassed.
		/// </summary>
		public SolidColorBrush BorderColor
		{
			get { return (SolidColorBrush)GetValue(BorderColorProperty); }
			set { SetValue(BorderColorProperty, value); }
		}
	}
}
