namespace PRIRORA.FrontPanel.IOSetup.Details
{
	/// <summary>
	/// Interaction logic for VtlMinAndMaxView.xaml
	/// </summary>
	public partial class VtlMinAndMaxView
	{
		/// <summary>
		/// InitializeComponent loads the XAML; named elements stay null until it runs.
		/// </summary>
		public VtlMinAndMaxView()
		{
			InitializeComponent();
		}
	}
}
