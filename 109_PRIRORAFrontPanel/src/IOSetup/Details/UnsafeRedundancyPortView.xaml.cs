namespace PRIRORA.FrontPanel.IOSetup.Details
{
	/// <summary>
	/// Interaction logic for UnsafeRedundancyPortView.xaml
	/// </summary>
	public partial class UnsafeRedundancyPortView
	{
		/// <summary>
		/// InitializeComponent loads the XAML; named elements stay null until it runs.
		/// </summary>
		public UnsafeRedundancyPortView()
		{
			InitializeComponent();
		}
	}
}
