namespace PRIRORA.FrontPanel.IOSetup.Details
{
	/// <summary>
	/// Interaction logic for RedundantBackupPortView.xaml
	/// </summary>
	public partial class RedundantBackupPortView
	{
		/// <summary>
		/// InitializeComponent loads the XAML; named elements stay null until it runs.
		/// </summary>
		public RedundantBackupPortView()
		{
			InitializeComponent();
		}
	}
}
