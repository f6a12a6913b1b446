using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Dynamics
{
	/// <summary>
	/// Interaction logic for RackGatePanel.xaml
	/// </summary>
	public partial class RackGatePanel
	{
		/// <summary>
		/// Loads the XAML layout; this panel has no code-behind logic.
		/// </summary>
		public RackGatePanel()
		{
			InitializeComponent();
		}
	}
}
