using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Modulation
{
	/// <summary>
	/// Interaction logic for FlangerPanningControl.xaml
	/// </summary>
	public partial class FlangerPanningControl
	{
	    public FlangerPanningControl()
	    {
	        // InitializeComponent must run first; named XAML elements are null before it.
	        InitializeComponent();
	    }
    }
}
