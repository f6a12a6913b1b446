using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Dynamics
{
	/// <summary>
	/// Interaction logic for BusCompPanel.xaml
	/// </summary>
	public partial class BusCompPanel
	{
		public BusCompPanel()
		{
			// Loads the XAML; code touching named elements must follow this call.
			InitializeComponent();
		}
	}
}
