using System.Windows.Controls;

namespace PRIRORA.DanteStageboxGUI.FocusViews
{
	/// <summary>
	///     Interaction logic for StageBoxFocusOutputsView.xaml
	/// </summary>
	public partial class StageBoxFocusOutputsView : UserControl, IHasScrollingContent
	{
		/// <summary>
		/// The inner channel view named ChannelsView must exist after this call, since GetListBox
		/// reads its Content.
		/// </summary>
		public StageBoxFocusOutputsView()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Returns the inner ListBox of the ScrollViewer.
		/// </summary>
		public ListBox GetListBox => ChannelsView.Content as ListBox;
	}
}
