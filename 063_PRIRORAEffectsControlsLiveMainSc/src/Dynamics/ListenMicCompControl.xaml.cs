using System.Windows.Controls;


namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Dynamics
{
	/// <summary>
	/// Interaction logic for ListenMicCompControl.xaml
	/// </summary>
	public partial class ListenMicCompControl
	{
	    public ListenMicCompControl()
	    {
	        // InitializeComponent must run first; named XAML elements are null before it.
	        InitializeComponent();
	    }
	}
}
