using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Dynamics
{
	/// <summary>
	/// Interaction logic for DeEsserPanel.xaml
	/// </summary>
	public partial class DeEsserPanel
	{
		public DeEsserPanel()
		{
			// Builds the tree from the XAML before any named element is used.
			InitializeComponent();
		}
	}
}
