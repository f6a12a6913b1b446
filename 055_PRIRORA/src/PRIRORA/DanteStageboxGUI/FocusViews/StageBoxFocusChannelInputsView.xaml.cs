/*
 * Keeps the inputs list box's selection and scroll position in step with its IChannelsVm data
 * context. Changes to the list's items and to its visibility call SetSelectedChannel on the view
 * model. Selection changes scroll the selected item into view, and this happens only while the
 * list box is visible.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.DanteStageboxGUI.FocusViews
{
    /// <summary>
    /// Interaction logic for StageBoxFocusChannelInputsView.xaml
    /// </summary>
    public partial class StageBoxFocusChannelInputsView : UserControl
    {
        public StageBoxFocusChannelInputsView()
        {
            // The Items collection can be subscribed only after InitializeComponent, because the
            // InputsViewListBox field is assigned when the XAML loads.
            InitializeComponent();
            ( ( INotifyCollectionChanged )InputsViewListBox.Items ).CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged( object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs )
        {
            if ( this.InputsViewListBox.IsVisible )
            {
                CleanAspect();
            }
        }

        #region Event Handling

        private void InputsViewListBox_OnSelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            if ( InputsViewListBox.IsVisible )
            {
                this.InputsViewListBox.ScrollIntoView( this.InputsViewListBox.SelectedItem );
            }
        }

        /// <summary>
        /// Runs on both showing and hiding, and passes true as the third argument, unlike the false
        /// passed after an item change that leaves nothing selected.
        /// </summary>
        private void InputsViewListBox_OnIsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            ( ( IChannelsVm )this.InputsViewListBox.DataContext )?.SetSelectedChannel( true, false,
                                                                                       true );
        }

        private void CleanAspect()
        {
            // A SelectedIndex of -1 means the item change left no selection, so the view model is
            // asked to pick a channel with a false third argument.
            if ( this.InputsViewListBox.SelectedIndex == -1 )
            {
                ( ( IChannelsVm )this.InputsViewListBox.DataContext )?.SetSelectedChannel( true, false, false );
            }

            if ( this.InputsViewListBox.IsVisible )
            {
                this.InputsViewListBox.ScrollIntoView( this.InputsViewListBox.SelectedItem );
            }
        }

        #endregion Event Handling
    }
}
