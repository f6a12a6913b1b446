using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Modulation
{
	/// <summary>
	/// Interaction logic for PhaserClassicPanel.xaml
	/// </summary>
	public partial class PhaserClassicPanel
	{
	    public PhaserClassicPanel()
	    {
	        // Builds the tree from the XAML before any named element is used.
	        InitializeComponent();
	    }
    }
}
