namespace PRIRORA.FrontPanel.IOSetup.Details.Options
{
	/// <summary>
	/// Interaction logic for NameOptionView.xaml
	/// </summary>
	public partial class NameOptionView
	{
		/// <summary>
		/// InitializeComponent loads the XAML; named elements stay null until it runs.
		/// </summary>
		public NameOptionView()
		{
			InitializeComponent();
		}
	}
}
