/*
 * Code-behind for a user control that loads its XAML and exposes a bindable HasDualControls flag,
 * false by default.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
	/// <summary>
	/// Interaction logic for ChannelInputStateControl.xaml
	/// </summary>
	public partial class ChannelInputStateControl : UserControl
	{
		public ChannelInputStateControl()
		{
			InitializeComponent();
		}

		public static readonly DependencyProperty HasDualControlsProperty = DependencyProperty.Register("HasDualControls",
			typeof(bool), typeof(ChannelInputStateControl), new UIPropertyMetadata(false));
		public bool HasDualControls
		{
			get => (bool)GetValue(HasDualControlsProperty);
			set => SetValue(HasDualControlsProperty, value);
		}

		/// <summary>
		/// Plain CLR property, not a dependency property, so it cannot be a binding target and
		/// raises no change notification.
		/// </summary>
		public bool DualControlsHaveCommonLegend { get; set; }
	}
}
