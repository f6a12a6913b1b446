using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Modulation
{
	/// <summary>
	/// Interaction logic for VoicedChorusPanel.xaml
	/// </summary>
	public partial class VoicedChorusPanel
	{
		public VoicedChorusPanel()
		{
			// InitializeComponent must run first; named XAML elements are null before it.
			InitializeComponent();
		}
	}
}
