namespace PRIRORA.FrontPanel.IOSetup.Details.Options
{
	/// <summary>
	/// Interaction logic for DanteSampleRateView.xaml
	/// </summary>
	public partial class DanteSampleRateView
	{
		/// <summary>
		/// InitializeComponent loads the XAML; named elements stay null until it runs.
		/// </summary>
		public DanteSampleRateView()
		{
			InitializeComponent();
		}
	}
}
