using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Delay
{
	/// <summary>
	/// Interaction logic for TapeEchoPanel.xaml
	/// </summary>
	public partial class TapeEchoPanel
	{
		/// <summary>
		/// Loads the XAML layout; this panel has no code-behind logic.
		/// </summary>
		public TapeEchoPanel()
		{
			InitializeComponent();
		}
	}
}
