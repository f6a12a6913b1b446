using System.Windows.Controls;


namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Modulation
{
	/// <summary>
	/// Interaction logic for FlangerEnvelopeControl.xaml
	/// </summary>
	public partial class FlangerEnvelopeControl
	{
	    public FlangerEnvelopeControl()
	    {
	        // InitializeComponent loads the XAML; named elements are null until it runs.
	        InitializeComponent();
	    }
    }
}
