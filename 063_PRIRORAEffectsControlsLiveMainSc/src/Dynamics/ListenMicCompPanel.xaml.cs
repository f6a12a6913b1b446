using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Dynamics
{
	/// <summary>
	/// Interaction logic for ListenMicCompPanel.xaml
	/// </summary>
	public partial class ListenMicCompPanel
	{
		public ListenMicCompPanel()
		{
			// Loads the XAML; code touching named elements must follow this call.
			InitializeComponent();
		}
	}
}
