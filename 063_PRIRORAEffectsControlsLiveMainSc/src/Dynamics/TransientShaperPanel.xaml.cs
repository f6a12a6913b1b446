using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Dynamics
{
	/// <summary>
	/// Interaction logic for TransientShaperPanel.xaml
	/// </summary>
	public partial class TransientShaperPanel 
	{
		
		/// <summary>
		/// Loads the XAML layout; this panel has no code-behind logic.
		/// </summary>
		public TransientShaperPanel()
		{
			this.InitializeComponent();
		}
	}
}
