namespace PRIRORA.FrontPanel.IOSetup.Details.Devices
{
	/// <summary>
	/// Interaction logic for GenericMadiDeviceView.xaml
	/// </summary>
	public partial class GenericMadiDeviceView
	{
		/// <summary>
		/// InitializeComponent loads the XAML; named elements stay null until it runs.
		/// </summary>
		public GenericMadiDeviceView()
		{
			InitializeComponent();
		}
	}
}
