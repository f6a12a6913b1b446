/*
 * Lets only one child list control hold a selection at a time. The one selected last is exposed
 * through GetListBox for IHasScrollingContent.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.DanteStageboxGUI.FocusViews
{
	/// <summary>
	/// Interaction logic for StageBoxFocusRensaviaView.xaml
	/// </summary>
	public partial class StageBoxFocusRensaviaView : UserControl, IHasScrollingContent
	{
		public static readonly DependencyProperty ChannelSwitchesEnabledProperty =
			DependencyProperty.Register(
				"ChannelSwitchesEnabled", typeof( bool ), typeof( StageBoxFocusRensaviaView ), new PropertyMetadata( false ) );

		public bool ChannelSwitchesEnabled
		{
			get => ( bool )GetValue( ChannelSwitchesEnabledProperty );
			set => SetValue( ChannelSwitchesEnabledProperty, value );
		}

		private UserControl _selectedListBox;

		/// <summary>
		/// Returns null until a selection has happened, or when the remembered control's Content is
		/// not a ListBox.
		/// </summary>
		public ListBox GetListBox => ( _selectedListBox != null ) ? _selectedListBox.Content as ListBox : null;

		#region Constructor(s)

		public StageBoxFocusRensaviaView()
		{
			InitializeComponent();
		}

		#endregion Constructor(s)

		private void ListBox_OnSelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			// An event from a different source clears the old list box's selection before that
			// source is stored, and a source that is not a UserControl stores null.
			if (   e.Source != _selectedListBox )
			{
				GetListBox?.UnselectAll();
				_selectedListBox = e.Source as UserControl;
			}
		}
	}
}
