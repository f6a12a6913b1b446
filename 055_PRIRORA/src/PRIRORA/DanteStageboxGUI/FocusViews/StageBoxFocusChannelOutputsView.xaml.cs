/*
 * Handles the outputs list box by calling SetSelectedChannel on the IChannelsVm data context, with
 * false first and true second. An item change while the list is visible resets the selection when
 * nothing is selected. Any visibility change makes the same call with true as the third argument.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.DanteStageboxGUI.FocusViews
{
    /// <summary>
    /// Interaction logic for StageBoxFocusChannelOutputsView.xaml
    /// </summary>
    public partial class StageBoxFocusChannelOutputsView : UserControl
    {
        public StageBoxFocusChannelOutputsView()
        {
            InitializeComponent();
            ( ( INotifyCollectionChanged )OutputsViewListBox.Items ).CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged( object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs )
        {
            if ( this.OutputsViewListBox.IsVisible )
            {
                CleanAspect();
            }
        }

        #region Event Handling

        private void OutputsViewListBox_OnSelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // Scrolling here does not check visibility, so it also runs while the list box is
            // hidden.
            this.OutputsViewListBox.ScrollIntoView( this.OutputsViewListBox.SelectedItem );
        }

        private void OutputsViewListBox_OnIsVisibleChanged( object                          sender,
                                                            DependencyPropertyChangedEventArgs e )
        {
            ( ( IChannelsVm )this.OutputsViewListBox.DataContext )?.SetSelectedChannel( false, true,
                                                                                        true );
        }

        private void CleanAspect()
        {
            // Only the empty-selection case is handled after an item change, and this method does
            // no scrolling of its own.
            if ( this.OutputsViewListBox.SelectedIndex == -1 )
            {
                ( ( IChannelsVm )this.OutputsViewListBox.DataContext )?.SetSelectedChannel( false, true, false );
            }
        }

        #endregion Event Handling
    }
}
