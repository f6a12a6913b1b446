/*
 * WPF UserControl with no logic of its own; building an instance simply loads its XAML.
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
	/// Interaction logic for FuncGenControl.xaml
	/// </summary>
	public partial class FuncGenControl : UserControl
	{

		#region ctor
		public FuncGenControl()
		{
			// Handlers wired in the markup are attached during this call.
			this.InitializeComponent();
		}
		#endregion

	}
}
