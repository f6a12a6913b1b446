using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Modulation
{
	/// <summary>
	/// Interaction logic for FlangerEnvelopePanel.xaml
	/// </summary>
	public partial class FlangerEnvelopePanel
	{
		public FlangerEnvelopePanel()
		{
			// Builds the tree from the XAML before any named element is used.
			InitializeComponent();
		}
	}
}
