namespace PRIRORA.FrontPanel.IOSetup.Details
{
	/// <summary>
	/// Interaction logic for SettingsView.xaml
	/// </summary>
	public partial class SettingsView
	{
		/// <summary>
		/// InitializeComponent loads the XAML; named elements stay null until it runs.
		/// </summary>
		public SettingsView()
		{
			InitializeComponent();
		}
	}
}
