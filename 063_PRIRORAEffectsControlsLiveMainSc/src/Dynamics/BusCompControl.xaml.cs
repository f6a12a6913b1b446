using System.Windows.Controls;


namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Dynamics
{
	/// <summary>
	/// Interaction logic for BusCompControl.xaml
	/// </summary>
	public partial class BusCompControl 
	{
	    public BusCompControl()
	    { 
	        // InitializeComponent must run first; named XAML elements are null before it.
	        InitializeComponent();
	    }

    }
}
