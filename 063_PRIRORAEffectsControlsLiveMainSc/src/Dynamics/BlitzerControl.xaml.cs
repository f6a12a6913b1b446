using System.Windows.Controls;


namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Dynamics
{
	/// <summary>
	/// Interaction logic for BlitzerControl.xaml
	/// </summary>
	public partial class BlitzerControl
	{
	    public BlitzerControl()
	    {
	        // Builds the tree from the XAML before any named element is used.
	        InitializeComponent();
	    }
	}
}
