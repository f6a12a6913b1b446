namespace PRIRORA.FrontPanel.IOSetup.Details.Options
{
	/// <summary>
	/// Interaction logic for StageBoxInfoView.xaml
	/// </summary>
	public partial class StageBoxInfoView
	{
		/// <summary>
		/// InitializeComponent loads the XAML; named elements stay null until it runs.
		/// </summary>
		public StageBoxInfoView()
		{
			InitializeComponent();
		}
	}
}
