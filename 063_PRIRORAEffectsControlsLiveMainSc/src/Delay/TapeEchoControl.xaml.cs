using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Delay
{
	/// <summary>
	/// Interaction logic for TapeEchoControl.xaml
	/// </summary>
	public partial class TapeEchoControl
	{
		/// <summary>
		/// Loads the XAML layout; this control has no code-behind logic.
		/// </summary>
		public TapeEchoControl()
		{
			InitializeComponent();
		}
	}
}
