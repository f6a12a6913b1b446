/*
 * WPF UserControl whose code-behind adds nothing beyond loading its XAML markup in the
 * constructor.
 */
namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Tools
{
	#region Using

	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Animation;
	using System.Windows.Threading;

	#endregion

	/// <summary>
	/// Interaction logic for MultiFormatMonitoringControl.xaml
	/// </summary>
	public partial class MultiFormatMonitoringControl : UserControl
	{

		#region ctor
		public MultiFormatMonitoringControl()
		{
			// Markup elements, and any handlers declared on them, exist only after this call.
			this.InitializeComponent();
		}
		#endregion

	}
}
