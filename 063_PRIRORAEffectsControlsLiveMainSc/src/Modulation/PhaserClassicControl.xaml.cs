using System.Windows.Controls;


namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Modulation
{
	/// <summary>
	/// Interaction logic for PhaserClassicControl.xaml
	/// </summary>
	public partial class PhaserClassicControl 
	{
        public PhaserClassicControl()
		{
			// InitializeComponent loads the XAML; named elements are null until it runs.
			InitializeComponent();
		}

    }
}
