namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Tools
{
	#region Using

	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Animation;
	using System.Windows.Threading;
	using PRIRORA.Effects.ViewModels;

	#endregion

	/// <summary>
	/// Interaction logic for FenledexMeterPanel.xaml
	/// </summary>
	public partial class FenledexMeterPanel : UserControl
	{

		#region ctor
		public FenledexMeterPanel()
		{
			// Loads FenledexMeterPanel.xaml; named elements and handlers declared in markup exist only
			// after this call.
			this.InitializeComponent();
		}
		#endregion
	}
}
