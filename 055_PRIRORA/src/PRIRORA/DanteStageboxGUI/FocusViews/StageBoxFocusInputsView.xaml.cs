using System.Windows.Controls;

namespace PRIRORA.DanteStageboxGUI.FocusViews
{
	/// <summary>
	///     Interaction logic for StageBoxFocusInputsView.xaml
	/// </summary>
	public partial class StageBoxFocusInputsView : UserControl, IHasScrollingContent
	{
		/// <summary>
		/// The inner channel view named ChannelsView must exist after this call, since GetListBox
		/// reads its Content.
		/// </summary>
		public StageBoxFocusInputsView()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Returns the inner ListBox of the ScrollViewer.
		/// </summary>
		public ListBox GetListBox => ChannelsView.Content as ListBox;
	}
}
