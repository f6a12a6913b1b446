/*
 * WPF UserControl that declares no state or handlers; its constructor only loads the paired XAML.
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
	/// Interaction logic for AutoBpmControl.xaml
	/// </summary>
	public partial class AutoBpmControl : UserControl
	{

		#region ctor
		public AutoBpmControl()
		{
			// Any code added later that touches named elements must run after this line.
			this.InitializeComponent();
		}
		#endregion

	}
}
