/*
 * WPF UserControl with an empty code-behind apart from a constructor that loads its XAML.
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
	/// Interaction logic for SignalDetectorControl.xaml
	/// </summary>
	public partial class SignalDetectorControl : UserControl
	{

		#region ctor
		public SignalDetectorControl()
		{
			// Named elements from the markup are unusable until this call completes.
			this.InitializeComponent();
		}
		#endregion

	}
}
