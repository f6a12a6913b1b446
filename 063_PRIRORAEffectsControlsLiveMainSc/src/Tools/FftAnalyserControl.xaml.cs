/*
 * WPF UserControl whose only code is a constructor that loads the matching XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Tools
{
	/// <summary>
	/// Interaction logic for FftAnalyserControl.xaml
	/// </summary>
	public partial class FftAnalyserControl : UserControl
	{

		#region ctor
		public FftAnalyserControl()
		{
			// Named element fields are null until this call assigns them.
			this.InitializeComponent();
		}
		#endregion

	}
}
