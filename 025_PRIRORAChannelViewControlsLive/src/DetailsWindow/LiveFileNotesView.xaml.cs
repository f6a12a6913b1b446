using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	/// <summary>
	/// Interaction logic for LiveFileNotesView.xaml
	/// </summary>
	public partial class LiveFileNotesView : UserControl
	{
		/// <summary>
		/// Code-behind only loads the notes text box.
		/// </summary>
		public LiveFileNotesView()
		{
			InitializeComponent();
		}
	}
}
