using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Dynamics
{
	/// <summary>
	/// Interaction logic for MultiBandCompPanel.xaml
	/// </summary>
	public partial class MultiBandCompPanel
	{
		/// <summary>
		/// Loads the XAML layout; this panel has no code-behind logic.
		/// </summary>
		public MultiBandCompPanel()
		{
			this.InitializeComponent();
		}
	}
}
