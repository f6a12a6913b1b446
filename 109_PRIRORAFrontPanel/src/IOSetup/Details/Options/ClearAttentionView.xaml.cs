namespace PRIRORA.FrontPanel.IOSetup.Details.Options
{
	/// <summary>
	/// Interaction logic for ClearAttentionView.xaml
	/// </summary>
	public partial class ClearAttentionView
	{
		/// <summary>
		/// InitializeComponent loads the XAML; named elements stay null until it runs.
		/// </summary>
		public ClearAttentionView()
		{
			InitializeComponent();
		}
	}
}
