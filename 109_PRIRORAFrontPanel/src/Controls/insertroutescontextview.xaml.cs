/*
 * Code-behind for a context view that loads its XAML and exposes a bindable StripRouting
 * dependency property, null by default.
 */
using System.Windows;
using System.Windows.Controls;

using PRIRORA.ViewModel.Channel;

namespace PRIRORA.FrontPanel.Controls
{
	/// <summary>
	/// Interaction logic for InsertRoutesContextView.xaml
	/// </summary>
	public partial class InsertRoutesContextView : UserControl
	{
		public InsertRoutesContextView()
		{
			InitializeComponent();
		}

		#region Dependency Properties

		public static readonly DependencyProperty StripRoutingProperty = DependencyProperty.Register(
			"StripRouting",
			typeof(StripRouting),
			typeof(InsertRoutesContextView),
			new PropertyMetadata(null /* default meta data */));

		/// <summary>
		/// The wrapper only forwards to the dependency property, so a value set by binding never
		/// passes through this setter.
		/// </summary>
		public StripRouting StripRouting
		{
			get
			{
				return (StripRouting)GetValue(StripRoutingProperty);
			}
			set
			{
				SetValue(StripRoutingProperty, value);
			}
		}

		#endregion Dependency Properties
	}
}
