/*
 * Code-behind that loads the control's XAML and adds one bool dependency property, ViewChooser,
 * for the markup or a parent to bind.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	public partial class StandardChannelInputParametersView : UserControl
	{
		public StandardChannelInputParametersView()
		{
			this.InitializeComponent();
		}

		public bool ViewChooser
		{
			get
			{
				return (bool)GetValue(ViewChooserProperty);
			}
			set
			{
				SetValue(ViewChooserProperty, value);
			}
		}

		/// <summary>
		/// Registered with a default of false, so the flag is off until a binding or setter sets
		/// it.
		/// </summary>
		public static readonly DependencyProperty ViewChooserProperty =
			DependencyProperty.Register("ViewChooser", typeof(bool), typeof(StandardChannelInputParametersView), new PropertyMetadata(false));
	}
}
