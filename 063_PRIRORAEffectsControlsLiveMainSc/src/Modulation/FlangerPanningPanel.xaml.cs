using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Modulation
{
	/// <summary>
	/// Interaction logic for FlangerPanningPanel.xaml
	/// </summary>
	public partial class FlangerPanningPanel
	{
	    public FlangerPanningPanel()
	    {
	        // Loads the XAML; code touching named elements must follow this call.
	        InitializeComponent();
	    }
    }
}
