using System.Windows.Controls;


namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Dynamics
{
	/// <summary>
	/// Interaction logic for DeEsserControl.xaml
	/// </summary>
	public partial class DeEsserControl
	{
	    public DeEsserControl()
	    {
	        // InitializeComponent loads the XAML; named elements are null until it runs.
	        InitializeComponent();
	    }
	}
}
