using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Dynamics
{
	/// <summary>
	/// Interaction logic for PrimarySourceExpanderControl.xaml
	/// </summary>
	public partial class PrimarySourceExpanderControl
	{
		/// <summary>
		/// Loads the XAML layout; this control has no code-behind logic.
		/// </summary>
		public PrimarySourceExpanderControl()
		{
			InitializeComponent();
		}
	}
}
