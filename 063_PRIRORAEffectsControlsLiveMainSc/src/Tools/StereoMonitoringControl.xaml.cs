/*
 * WPF UserControl whose class declares only a constructor, and that constructor just loads the
 * paired XAML.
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
	/// Interaction logic for StereoMonitoringControl.xaml
	/// </summary>
	public partial class StereoMonitoringControl : UserControl
	{

		#region ctor
		public StereoMonitoringControl()
		{
			// Fields for named markup elements stay null before this call fills them.
			this.InitializeComponent();
		}
		#endregion

	}
}
